/*
 * Wraps the cross-platform in-app client: the constructor connects it and registers this object as
 * the transaction observer, and Purchase stores the SKU and callback, shows loading and starts a
 * payment. Subclasses handle transaction updates, then call FinishTransaction on success or one of
 * the error helpers. Each of these ending paths resets the shared SKU, transaction and callback
 * through ClearVars, so the next Purchase can start.
 */
using System;
using SA.CrossPlatform.InApp;
using SA.FirebaseWrapper;
using SA.Foundation.Templates;

public abstract class AbstractStoreManager : UM_iTransactionObserver
{
    /// <summary>
    /// Pending purchase callback; while it is non-null, Purchase refuses new requests.
    /// </summary>
    protected Action m_purchaseCallback;

    protected UM_iTransaction m_transaction;

    protected abstract void OnStoreKitInitComplete(SA_Result obj);

    public abstract void OnRestoreTransactionsComplete(SA_Result result);
    public abstract void OnTransactionUpdated(UM_iTransaction transaction);

    public abstract void Restore();

    #region basic

    protected AbstractStoreManager()
    {
        UM_InAppService.Client.Connect(OnStoreKitInitComplete);
        UM_InAppService.Client.SetTransactionObserver(this);
    }

    protected string m_purchasedSku = string.Empty;

    /// <summary>
    /// The early return blocks only while a non-null callback is pending. A purchase started with a
    /// null callback leaves the field null, so it does not block the next one.
    /// </summary>
    public void Purchase(string SKU, Action targetCallback = null)
    {
        UnityEngine.Debug.Log("[STORE MANAGER] purchase passo 1");
        if (m_purchaseCallback != null)
            return;
        UnityEngine.Debug.Log("[STORE MANAGER] purchase passo 2");
        m_purchaseCallback = targetCallback;

        MenuNavigationManager.Instance.addLoading();

        UnityEngine.Debug.Log("[STORE MANAGER] purchase" + SKU);
        m_purchasedSku = SKU;

        UM_InAppService.Client.AddPayment(SKU);
    }

    public virtual void FireCallback(string productIdentifier)
    {
        if (m_purchaseCallback != null)
        {
            m_purchaseCallback();
            m_purchaseCallback = null;
        }
    }

    protected void PurchaseError()
    {
        UnityEngine.Debug.Log("[STORE MANAGER] purchaserError");
        PopUpHandler.ActivatePopup("lbl_errcrate_title", "lbl_errcrate_text", null, "lbl_errcrate_btn", null);
        MenuNavigationManager.Instance.removeLoading();
        ClearVars();
    }

    protected void PurchaseErrorValidation()
    {
        MenuNavigationManager.Instance.removeLoading();
        UnityEngine.Debug.Log("[STORE MANAGER] purchaserError");
        PopUpHandler.ActivatePopup("lbl_validateError_title", "lbl_validateError_text", null, "lbl_validateError_btn", null);
        ClearVars();
    }

    protected void FinishTransaction()
    {
        UM_InAppService.Client.FinishTransaction(m_transaction);
        // FireCallback runs before ClearVars because ClearVars nulls the callback it would invoke.
        FireCallback(m_purchasedSku);
        ClearVars();
    }

    private void ClearVars()
    {
        m_transaction = null;
        m_purchaseCallback = null;
        m_purchasedSku = string.Empty;
    }

    #endregion
}
