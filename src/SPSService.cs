/*
 * Checks or records the service date (SPS) for the logged-in customer. If login data already marks
 * it valid, nothing else happens. Otherwise a reachability test on the registered "spssite"
 * address picks the path: online, the date is fetched and joined to the customer's serial;
 * offline, the user imports the content through a dialog. The resulting string is then sent
 * through the "setspsservicedate" dispatch.
 */
using System;
using SelsaRo.U8.Framework.LoginContext;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace SelsaRo.U8.Framework.Login.UI
{
    class SPSService
    {
        public SPSService()
        {
        }

        public static bool GetSPS(SelsaRo.U8.Framework.LoginContext.UserData userInf, LoginedDataHead LoginedInfo)
        {
            // An already validated login skips every network and dialog step and reports success.
            if (LoginedInfo.ValidateSPS)
            {
                return true;
            }

            bool isnetwork = NetworkHelp.TestConnected(U8RegisterSiteInfo.GetRegisterSiteURL("spssite"));
            RightServerHead rth = new RightServerHead(userInf.Customer, false, true); 
            string sps = string.Empty;
            CommonParameters cp = new CommonParameters();

            if (isnetwork)
            {
                string spsDate = U8RegisterSiteInfo.GetSPSDate(rth, LoginedInfo.SysUpgradeDate);
                if (string.IsNullOrEmpty(spsDate))
                {
                    LogService.WriteWarn("spsDate:" + spsDate);

                    CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.SPSServiceOutdate"));
                    return false;
                }
                
                // For example, serial "S1" and date "D" give "S1|D"; Para2 records the source,
                // false for fetched and true for imported.
                sps = rth.SDSerial + "|" + spsDate;

                cp.Para2 = false;
            }
            else
            {
                FrmImportSPS frmSPS = new FrmImportSPS(rth);
                if (frmSPS.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    sps = frmSPS.SpsContent;
                    cp.Para2 = true;
                }
                frmSPS.Dispose(); 
            }

            // Empty when the import dialog was cancelled or returned no content, so nothing is
            // dispatched.
            if (string.IsNullOrEmpty(sps))
            {
                return false;
            }

            try
            {
                cp.Para1 = sps;

                // The dispatch gets a fresh UserData carrying only uuid and LanguageID.
                UserData ud = new SelsaRo.U8.Framework.LoginContext.UserData();
                ud.uuid = userInf.uuid;
                ud.LanguageID = userInf.LanguageID;

                CommonFunction.GetDefaultCallCreditIdentity().BFDispatch("setspsservicedate", ud, ref cp);
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex.StackTrace + "\n" + ex.Message);
                throw ex;
            }
            return true;
        }
    }

    [System.Runtime.InteropServices.GuidAttribute("E1E12550-DFFF-479C-9554-CF8F35460056")]
    public enum ServerType
    {
        WEB,
        OA,
        CRM,
        /// <summary>
        /// WEB, OA and CRM already take 0 to 2, so 3 keeps the sequence; AIO continues at 4.
        /// </summary>
        UTU = 3,
        AIO,
        BA,
        CRMW,
        PATCH,
        WECHAT,
        MA,
        IISP,
        VER,
        WX,
    }
}
