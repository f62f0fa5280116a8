/*
 * Checks the script that gives a firearm back its shoulder stock: once HasActiveShoulderStock or
 * StockPos has been cleared, the next Update is expected to set the flag again and restore
 * StockPos, either the Transform the firearm held when the script was added or the script's
 * OverrideBaseStockPos. No restore is expected while an AttachableStock under the firearm has a
 * curMount, nor for a firearm that never had a stock. Each Update is sent by hand through
 * SendMessage.
 */
using FistVR;
using UnityEngine;
using Xunit;

// The stand-ins' scene is shared state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StockFixTests
{
    private static FVRFireArm Firearm(bool hasStock)
    {
        FVRFireArm gun = new GameObject("gun").AddComponent<FVRFireArm>();
        gun.HasActiveShoulderStock = hasStock;
        // The stock Transform belongs to a separate object, not parented to the gun.
        gun.StockPos = hasStock ? new GameObject("stock").transform : null;
        return gun;
    }

    [Fact]
    public void LostStockIsRestoredOnNextUpdate()
    {
        FVRFireArm gun = Firearm(true);
        // Kept before the script is added, so Assert.Same can check that the very same Transform
        // comes back.
        Transform stockPos = gun.StockPos;
        gun.gameObject.AddComponent<AttachableStockFix>();

        gun.HasActiveShoulderStock = false;
        gun.StockPos = null;
        gun.gameObject.SendMessage("Update");

        Assert.True(gun.HasActiveShoulderStock);
        Assert.Same(stockPos, gun.StockPos);
    }

    [Fact]
    public void FirearmOnParentFoundLaterUsesOverrideStockPos()
    {
        FVRFireArm gun = Firearm(true);
        GameObject child = new GameObject("child");
        // The script starts on an unparented object, so the first Update finds no firearm above
        // it; only after SetParent does an Update reach the gun.
        AttachableStockFix fix = child.AddComponent<AttachableStockFix>();
        fix.OverrideBaseStockPos = new GameObject("override").transform;
        child.SendMessage("Update");
        child.transform.SetParent(gun.transform);
        child.SendMessage("Update");

        // Only StockPos is cleared and the flag stays true; the override is expected to win over
        // the gun's own stock Transform.
        gun.StockPos = null;
        child.SendMessage("Update");

        Assert.True(gun.HasActiveShoulderStock);
        Assert.Same(fix.OverrideBaseStockPos, gun.StockPos);
    }

    [Fact]
    public void NothingIsRestoredWithMountedStockOrWithoutBaseStock()
    {
        FVRFireArm gun = Firearm(true);
        gun.gameObject.AddComponent<AttachableStockFix>();
        GameObject attachment = new GameObject("stock attachment");
        attachment.transform.SetParent(gun.transform);
        AttachableStock stock = attachment.AddComponent<AttachableStock>();
        stock.Attachment.curMount = gun.transform;
        gun.HasActiveShoulderStock = false;
        // While the attachment's curMount is set nothing is restored; clearing it lets the next
        // Update restore the flag.
        gun.gameObject.SendMessage("Update");
        Assert.False(gun.HasActiveShoulderStock);

        stock.Attachment.curMount = null;
        gun.gameObject.SendMessage("Update");
        Assert.True(gun.HasActiveShoulderStock);

        FVRFireArm bare = Firearm(false);
        bare.gameObject.AddComponent<AttachableStockFix>();
        // A firearm created without a stock stays without one.
        bare.gameObject.SendMessage("Update");
        Assert.False(bare.HasActiveShoulderStock);
    }
}
