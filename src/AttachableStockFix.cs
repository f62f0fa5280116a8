using UnityEngine;
using FistVR;

// ==============================================================================
// AttachableStockFix.cs - Shoulder Stock Registration Compatibility Fix
// Restores the firearm's built-in shoulder stock registration whenever it is
// lost while no stock attachment is mounted.
// ==============================================================================

public class AttachableStockFix : MonoBehaviour
{
    /// <summary>
    /// Used instead of the firearm's own StockPos when set, so a stock position can still be
    /// restored if StockPos is empty on load.
    /// </summary>
    [Tooltip("Manually assign the base stock position transform if it is not automatically detected from the firearm.")]
    public Transform OverrideBaseStockPos;
    [Tooltip("Forces the base firearm to register an active shoulder stock upon restoring.")]
    public bool OverrideHasActiveStock = true;

    private FVRFireArm m_firearm;
    private Transform m_savedBaseStockPos;
    /// <summary>
    /// Decided once; when false, Update never restores anything on this firearm.
    /// </summary>
    private bool m_savedBaseHasStock;
    private bool m_hasInitializedBaseStock = false;

    public void Awake()
    {
        InitializeFirearm();
    }

    public void Update()
    {
        // Continuous monitoring check each frame
        if (m_firearm == null)
        {
            // Keeps trying each frame until a firearm turns up on this object or a parent.
            InitializeFirearm();
            if (m_firearm == null)
            {
                return;
            }
        }

        if (!m_hasInitializedBaseStock)
        {
            CaptureBaseStock();
        }

        // Firearms that had no stock to begin with are left unchanged.
        if (!m_savedBaseHasStock)
        {
            return;
        }

        // Detect if the firearm lost its shoulder stock registration
        if (m_firearm.HasActiveShoulderStock == false || m_firearm.StockPos == null)
        {
            // A mounted stock attachment supplies its own registration, so the base stock is
            // restored only when none is mounted.
            if (!HasMountedStockAttachment())
            {
                // Restores the captured transform, which may be null if none was captured;
                // HasActiveShoulderStock is still set true.
                m_firearm.StockPos = m_savedBaseStockPos;
                m_firearm.HasActiveShoulderStock = true;
            }
        }
    }

    private void InitializeFirearm()
    {
        m_firearm = GetComponent<FVRFireArm>();
        if (m_firearm == null)
        {
            m_firearm = GetComponentInParent<FVRFireArm>();
        }

        if (m_firearm != null && !m_hasInitializedBaseStock)
        {
            CaptureBaseStock();
        }
    }

    private void CaptureBaseStock()
    {
        if (m_firearm == null)
        {
            return;
        }

        if (OverrideBaseStockPos != null)
        {
            m_savedBaseStockPos = OverrideBaseStockPos;
        }
        else
        {
            // A mounted stock attachment holds StockPos, so capture waits until none is mounted.
            if (HasMountedStockAttachment())
            {
                return;
            }
            m_savedBaseStockPos = m_firearm.StockPos;
        }

        // With no active stock, a saved position counts only when OverrideHasActiveStock is on.
        m_savedBaseHasStock = m_firearm.HasActiveShoulderStock || (m_savedBaseStockPos != null && OverrideHasActiveStock);
        m_hasInitializedBaseStock = true;
    }

    // Detects if any shoulder stock attachment is currently mounted on the weapon
    private bool HasMountedStockAttachment()
    {
        if (m_firearm == null)
        {
            return false;
        }

        // Includes inactive children, so stock components on disabled objects are checked too;
        // only one with a current mount counts.
        AttachableStock[] attachmentStocks = m_firearm.GetComponentsInChildren<AttachableStock>(true);
        foreach (AttachableStock stock in attachmentStocks)
        {
            if (stock != null && stock.Attachment != null && stock.Attachment.curMount != null)
            {
                // Attachment is physically mounted to the weapon
                return true;
            }
        }

        return false;
    }
}
