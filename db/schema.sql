-- PostgreSQL stand-in for the gateway's SQL Server databases: one database serves the gateway (PG), the web admin
-- (WEBADMIN) and the user's ODIN database. One function per stored procedure the code calls, named as it names it.
SET client_min_messages = warning;
DROP SCHEMA IF EXISTS public CASCADE;
CREATE SCHEMA public;

-- ===== Gateway =====
CREATE TABLE tblUniqueId (nId int PRIMARY KEY, nValue bigint NOT NULL);
CREATE TABLE tblBank (sBankId text PRIMARY KEY, sBankURL text, sReturnURL text, sReconciliationURL text);
CREATE TABLE tblBankMerchant (sBankId text, sProductId text, sUserGroupId text DEFAULT '', sMemberLoginId text, sMemberPassword text,
    sATOMRequestHASHKey text, sATOMResponseHASHKey text, sBankURL text, sReturnURL text, sMerchantVPA text, sMerchantId text, sMerchantName text);
CREATE TABLE tblPGPeriodicityMapping (sProductId text, nPGPeriodicityId int);
CREATE TABLE tblMarketSegmentMapping (sProductId text, nMarketSegmentId int, sMappedProductId text);
CREATE TABLE tblUPIApplicationMapping (sProduct text, sMemberID text, sProductValue text);
CREATE TABLE tblMessage (sMsgCode text PRIMARY KEY, sMsgValue text);
CREATE TABLE tblAdminPeriodicityDetails (sTransactionRefNo text, nPGPeriodicityId int, sFlag text, sManagerVersion text);
CREATE TABLE tblFundsAllocation (sClientId text, nProductId int, nAmount numeric, nServiceCharge numeric, sTransactionRefNo text, sGroupId text, dCreated timestamp DEFAULT now());
CREATE TABLE tblBankRequest (sInterfaceType text, sAppId text, sTransactionId text, sAgencyId text, sTransactionRefNo text, sFromCustId text,
    sFromAccountNo text, sAccountCustId text, sToAccountNo text, sDescription text, nAmount numeric, nServiceCharge numeric, sCurrency text,
    sSuccessFlag text, sFailureFlag text, sBankId text, sDateTime text, sProduct text, sManagerId text, sProductId text, sGroupId text,
    sBrokerCode text, sStoredProcedureName text, sExpiryDate text, sBankReference text, sINBRefNo text, sExtra text, nOdinLogin int,
    sManagerVersion text, sAggregatorProductId text, sSubMerchantId text, sIOBTokenId text, sUPIID text, sUPIOrderID text,
    sCheckSum text, sResponseCode text, sBankResponseRefNo text, dCreated timestamp DEFAULT now());
CREATE TABLE tblPGATOMResponse (sTransactionRefNo text, sStatusCode text, sTransactionType text, sTempTransactionId text, sToken text,
    sTransactionStage text, sExtra1 text, sExtra2 text, sClientId text, dCreated timestamp DEFAULT now());
CREATE TABLE tblCITITrace (nTraceId serial, sTransactionRefNo text, sPGTraceNo text);
CREATE TABLE tblTradingBalance (nProductCode int, sUserId text, sGroupId text, nAmount numeric, PRIMARY KEY (nProductCode, sUserId, sGroupId));
CREATE TABLE tblFundWithdrawal (sTransactionRefNo text, sUserId text, sGroupId text, sProductCode text, nAmount numeric, sProcessed text, dCreated timestamp DEFAULT now());
CREATE TABLE tblBankLienResponse (sBankId text, sTxnRefNo text, sClientId text, sGroupId text, nRequestType int, sResponseCode text, sResponseDesc text, sBankRefNo text);
CREATE TABLE tblUploadedRelease (sUserId text, sGroupId text, sBankId text, nDate bigint, nAmount numeric);

CREATE FUNCTION stp_GetUniqueID(p_id int) RETURNS text LANGUAGE sql AS
$$ UPDATE tblUniqueId SET nValue = nValue + 1 WHERE nId = p_id RETURNING lpad(nValue::text, p_id, '0') $$;

CREATE FUNCTION stp_GetActiveBankDetails(p_bank text) RETURNS TABLE (sBankId text, sBankURL text) LANGUAGE sql AS
$$ SELECT sBankId, sBankURL FROM tblBank WHERE sBankId = p_bank $$;

CREATE FUNCTION stp_GetBankIDURL(p_bank text) RETURNS TABLE (sBankId text, ReturnURL text) LANGUAGE sql AS
$$ SELECT sBankId, sReturnURL FROM tblBank WHERE sBankId = p_bank $$;

CREATE FUNCTION stp_GetBankURLDetails(p_bank text) RETURNS TABLE (sBankId text, sReconciliationURL text) LANGUAGE sql AS
$$ SELECT sBankId, sReconciliationURL FROM tblBank WHERE sBankId = p_bank AND coalesce(sReconciliationURL, '') <> '' $$;

CREATE FUNCTION stp_GetBankMerchantAndGroupId(p_bank text, p_product text, p_group text) RETURNS SETOF tblBankMerchant LANGUAGE sql AS
$$ SELECT * FROM tblBankMerchant WHERE sBankId = p_bank AND sProductId = p_product AND sUserGroupId = coalesce(p_group, '') $$;

CREATE FUNCTION stp_GetBankProductMappingDetails(p_bank text, p_product text, p_group text) RETURNS SETOF tblBankMerchant LANGUAGE sql AS
$$ SELECT * FROM stp_GetBankMerchantAndGroupId(p_bank, p_product, p_group) $$;

CREATE FUNCTION stp_GetMappedPGPeriodicity(p_product text, p_flag text, p_manager_version text) RETURNS TABLE (nPGPeriodicityId int) LANGUAGE sql AS
$$ SELECT nPGPeriodicityId FROM tblPGPeriodicityMapping WHERE sProductId = p_product ORDER BY 1 $$;

CREATE FUNCTION stp_GetMappedPeriodicity(p_product int, p_manager_version text) RETURNS TABLE (nPGPeriodicityId int) LANGUAGE sql AS
$$ SELECT nPGPeriodicityId FROM tblPGPeriodicityMapping WHERE sProductId = p_product::text ORDER BY 1 $$;

CREATE FUNCTION stp_PGGetMappedMarketSegmentForAggregators(p_product text, p_manager_version text) RETURNS TABLE (nMarketSegmentId int, sProductId text) LANGUAGE sql AS
$$ SELECT nMarketSegmentId, sMappedProductId FROM tblMarketSegmentMapping WHERE sProductId = p_product ORDER BY 1 $$;

CREATE FUNCTION stp_PGGetUPIApplicationMapping(p_product text) RETURNS TABLE (sMemberID text, sProductValue text) LANGUAGE sql AS
$$ SELECT sMemberID, sProductValue FROM tblUPIApplicationMapping WHERE sProduct = p_product $$;

CREATE FUNCTION stp_PGGetMsgCodeValue(p_code text) RETURNS text LANGUAGE sql AS
$$ SELECT sMsgValue FROM tblMessage WHERE sMsgCode = p_code $$;

CREATE FUNCTION stp_InsertAdminPeriodicityDetails(p_ref text, p_periodicity int, p_flag text, p_manager_version text) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tblAdminPeriodicityDetails VALUES (p_ref, p_periodicity, p_flag, p_manager_version) $$;

CREATE FUNCTION stp_InsertFundsAllocation(p_client text, p_product int, p_amount numeric, p_service_charge numeric, p_ref text, p_group text) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tblFundsAllocation (sClientId, nProductId, nAmount, nServiceCharge, sTransactionRefNo, sGroupId) VALUES (p_client, p_product, p_amount, p_service_charge, p_ref, p_group) $$;

CREATE FUNCTION stp_InsertBankRequest(p_interface text, p_app_id text, p_transaction_id text, p_agency text, p_ref text, p_client text,
    p_from_account text, p_account_cust_id text, p_to_account text, p_description text, p_amount numeric, p_service_charge numeric,
    p_currency text, p_success text, p_failure text, p_bank text, p_date_time text, p_product text, p_manager_id text, p_product_id text,
    p_group text, p_broker_code text, p_sp_name text, p_expiry text, p_bank_reference text, p_inb_ref text, p_extra text, p_odin_login int,
    p_manager_version text, p_aggregator_product text, p_sub_merchant text, p_iob_token text, p_upi_id text, p_upi_order_id text)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tblBankRequest VALUES (p_interface, p_app_id, p_transaction_id, p_agency, p_ref, p_client, p_from_account, p_account_cust_id,
    p_to_account, p_description, p_amount, p_service_charge, p_currency, p_success, p_failure, p_bank, p_date_time, p_product, p_manager_id,
    p_product_id, p_group, p_broker_code, p_sp_name, p_expiry, p_bank_reference, p_inb_ref, p_extra, p_odin_login, p_manager_version,
    p_aggregator_product, p_sub_merchant, p_iob_token, p_upi_id, p_upi_order_id) $$;

CREATE FUNCTION stp_UpdateCheckSum(p_checksum text, p_ref text, p_bank text) RETURNS void LANGUAGE sql AS
$$ UPDATE tblBankRequest SET sCheckSum = p_checksum WHERE sTransactionRefNo = p_ref AND sBankId = p_bank $$;

CREATE FUNCTION stp_InsertPGATOMResponse(p_ref text, p_status text, p_type text, p_temp_id text, p_token text, p_stage text, p_extra1 text, p_extra2 text, p_client text)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tblPGATOMResponse VALUES (p_ref, p_status, p_type, p_temp_id, p_token, p_stage, p_extra1, p_extra2, p_client) $$;

-- CITI's trace number: three letters and three digits (AAA001, AAA002, ... AAA999, AAB000, ...).
CREATE FUNCTION stp_GenerateCITITraceNumber(p_ref text) RETURNS text LANGUAGE sql AS
$$ INSERT INTO tblCITITrace SELECT n, p_ref, chr(65 + (n / 676000) % 26) || chr(65 + (n / 26000) % 26) || chr(65 + (n / 1000) % 26) || lpad((n % 1000)::text, 3, '0')
   FROM (SELECT nextval('tblcititrace_ntraceid_seq')::int n) s RETURNING sPGTraceNo $$;

-- Today's requests of the client at the bank, holds adding and releases taking away.
CREATE FUNCTION stp_PGGetTodaysReleaseAmount(p_client text, p_group text, p_bank text, p_from bigint, p_to bigint, p_product_code text, p_account text DEFAULT NULL)
RETURNS numeric LANGUAGE sql AS
$$ SELECT coalesce(sum(CASE sAppId WHEN 'P' THEN nAmount WHEN 'N' THEN -nAmount ELSE 0 END), 0) FROM tblBankRequest
   WHERE sFromCustId = p_client AND sGroupId = p_group AND sBankId = p_bank AND (p_account IS NULL OR sFromAccountNo = p_account)
     AND to_char(dCreated, 'YYYYMMDD')::bigint BETWEEN p_from AND p_to $$;

CREATE FUNCTION stp_PGGetTodaysReleaseAmountFromBankRequest(p_client text, p_group text, p_bank text, p_from bigint, p_to bigint, p_product_code text)
RETURNS numeric LANGUAGE sql AS
$$ SELECT stp_PGGetTodaysReleaseAmount(p_client, p_group, p_bank, p_from, p_to, p_product_code) $$;

CREATE FUNCTION stp_PGGetTodaysUploadedReleaseAmount(p_client text, p_group text, p_bank text, p_from bigint, p_to bigint) RETURNS numeric LANGUAGE sql AS
$$ SELECT coalesce(sum(nAmount), 0) FROM tblUploadedRelease WHERE sUserId = p_client AND sGroupId = p_group AND sBankId = p_bank AND nDate BETWEEN p_from AND p_to $$;

-- Today's PNB amounts of the client in the gateway (releases negative), for the lien reconciliation.
CREATE FUNCTION stp_GetTransactionDetails(p_from text, p_to text, p_type int, p_bank text, p_flag text, p_extra text, p_limits text, p_client text)
RETURNS TABLE (sTransactionRefNo text, nAmount numeric) LANGUAGE sql AS
$$ SELECT sTransactionRefNo, CASE sAppId WHEN 'N' THEN -nAmount ELSE nAmount END FROM tblBankRequest
   WHERE sBankId = p_bank AND sFromCustId = p_client AND dCreated::date BETWEEN to_date(p_from, 'MM/DD/YYYY') AND to_date(p_to, 'MM/DD/YYYY') $$;

-- A hold is refused ('0') while the client's last CBI request is a hold.
CREATE FUNCTION stp_PGCheckCBILastTransaction(p_client text, p_app_id text, p_bank text) RETURNS text LANGUAGE sql AS
$$ SELECT CASE WHEN p_app_id = 'P' AND (SELECT sAppId FROM tblBankRequest WHERE sFromCustId = p_client AND sBankId = p_bank ORDER BY dCreated DESC LIMIT 1) = 'P'
   THEN '0' ELSE '1' END $$;

-- The reference number of the client's latest hold at the bank on that day.
CREATE FUNCTION stp_PGGetINBRefNo(p_client text, p_group text, p_bank text, p_date text) RETURNS text LANGUAGE sql AS
$$ SELECT coalesce((SELECT sTransactionRefNo FROM tblBankRequest WHERE sFromCustId = p_client AND sGroupId = p_group AND sBankId = p_bank AND sAppId = 'P'
   AND dCreated::date = to_date(p_date, 'MM/DD/YYYY') ORDER BY dCreated DESC LIMIT 1), '') $$;

-- INDIAN's journal: the client's latest hold today at the bank (amount 0 when none).
CREATE FUNCTION stp_PGGetJournalNo(p_client text, p_group text, p_bank text, p_amount numeric) RETURNS TABLE (sINBRefNo text, sBankRefNo text, nAmount numeric) LANGUAGE sql AS
$$ SELECT * FROM (SELECT sTransactionRefNo, sTransactionRefNo, nAmount FROM tblBankRequest WHERE sFromCustId = p_client AND sGroupId = p_group
     AND sBankId = p_bank AND sAppId = 'P' AND dCreated::date = current_date ORDER BY dCreated DESC LIMIT 1) j
   UNION ALL SELECT '', '', 0 WHERE NOT EXISTS (SELECT 1 FROM tblBankRequest WHERE sFromCustId = p_client AND sGroupId = p_group
     AND sBankId = p_bank AND sAppId = 'P' AND dCreated::date = current_date) $$;

CREATE FUNCTION stp_PGUpdateTradingBalance(p_product_code int, p_user text, p_amount numeric, p_group text) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tblTradingBalance VALUES (p_product_code, p_user, p_group, p_amount)
   ON CONFLICT (nProductCode, sUserId, sGroupId) DO UPDATE SET nAmount = excluded.nAmount $$;

CREATE FUNCTION stp_PGGetAvailableProductBalanceForMFIPO(p_user text, p_group text, p_product int) RETURNS TABLE (nPeriodicity int, nAmount numeric) LANGUAGE sql AS
$$ SELECT nProductCode, nAmount / 100 FROM tblTradingBalance WHERE sUserId = p_user AND sGroupId = p_group AND nProductCode = p_product $$;

-- The withdrawal (negative rupees) of a release against the product's trading balance (paise): 'Y' when it is covered.
CREATE FUNCTION stp_PGFundWithdrawal(p_ref text, p_user text, p_group text, p_product_code text, p_amount numeric) RETURNS text LANGUAGE plpgsql AS
$$ BEGIN
    UPDATE tblTradingBalance SET nAmount = nAmount + p_amount * 100
     WHERE sUserId = p_user AND sGroupId = p_group AND nProductCode = p_product_code::int AND nAmount + p_amount * 100 >= 0;
    IF NOT FOUND THEN RETURN 'N'; END IF;
    INSERT INTO tblFundWithdrawal (sTransactionRefNo, sUserId, sGroupId, sProductCode, nAmount, sProcessed) VALUES (p_ref, p_user, p_group, p_product_code, p_amount, 'Y');
    RETURN 'Y';
END $$;

CREATE FUNCTION stp_PGCheckFundWithdrawal(p_ref text) RETURNS text LANGUAGE sql AS
$$ SELECT coalesce((SELECT sProcessed FROM tblFundWithdrawal WHERE sTransactionRefNo = p_ref LIMIT 1), 'N') $$;

CREATE FUNCTION stp_GetBankRequestDetails(p_bank text, p_ref text, p_extra text) RETURNS SETOF tblBankRequest LANGUAGE sql AS
$$ SELECT * FROM tblBankRequest WHERE sBankId = p_bank AND sTransactionRefNo = p_ref $$;

CREATE FUNCTION stp_PGInsertBOBResponse(p_bank text, p_ref text, p_client text, p_group text, p_request_type int, p_code text, p_desc text, p_bank_ref text)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tblBankLienResponse VALUES (p_bank, p_ref, p_client, p_group, p_request_type, p_code, p_desc, p_bank_ref) $$;

CREATE FUNCTION stp_PGCheckIfBOBRequestProcessed(p_bank text, p_ref text, p_client text, p_group text, p_request_type int, p_flag boolean)
RETURNS TABLE (bResponseRecd boolean, sResponseCode text, sResponseDesc text, sTxnRefNo text) LANGUAGE sql AS
$$ SELECT true, sResponseCode, sResponseDesc, sTxnRefNo FROM tblBankLienResponse WHERE sBankId = p_bank AND sTxnRefNo = p_ref AND nRequestType = p_request_type
   UNION ALL SELECT false, '', '', p_ref WHERE NOT EXISTS (SELECT 1 FROM tblBankLienResponse WHERE sBankId = p_bank AND sTxnRefNo = p_ref AND nRequestType = p_request_type) $$;

CREATE FUNCTION stp_PGUpdateBankResponse(p_bank text, p_ref text, p_success text, p_code text, p_bank_ref text) RETURNS void LANGUAGE sql AS
$$ UPDATE tblBankRequest SET sSuccessFlag = p_success, sFailureFlag = CASE p_success WHEN 'Y' THEN 'N' ELSE 'Y' END, sResponseCode = p_code, sBankResponseRefNo = p_bank_ref
   WHERE sBankId = p_bank AND sTransactionRefNo = p_ref $$;

-- ===== Web admin =====
CREATE TABLE tblWAUser (sUserId text, sGroupId text, sUserName text, sUserCode text, sGroupCode text, sMobile text, sEmail text, sManagerVersion text,
    bOdinUser boolean, bLoginThroughOdin boolean, nTemplateId int, sMktSegmentsAllowed text, sPAN text);
CREATE TABLE tblWAUserBank (sUserId text, sGroupId text, sAccountNo text, sBankName text, sIFSC text);
CREATE TABLE tblWASession (sSessionId text, sUserId text, dExpiry timestamp);

CREATE FUNCTION stp_WAGetUserDetails(p_user text, p_group text) RETURNS SETOF tblWAUser LANGUAGE sql AS
$$ SELECT * FROM tblWAUser WHERE sUserId = p_user AND sGroupId = p_group $$;

CREATE FUNCTION stp_WAGetUserBankDetails(p_user text, p_group text, p_extra text, p_account text, p_product text) RETURNS SETOF tblWAUserBank LANGUAGE sql AS
$$ SELECT * FROM tblWAUserBank WHERE sUserId = p_user AND sGroupId = p_group AND (coalesce(p_account, '') = '' OR sAccountNo = p_account) $$;

CREATE FUNCTION stp_WAGetUser_PersonalInfo(p_user text, p_group text) RETURNS TABLE (sUserId text, sPAN text) LANGUAGE sql AS
$$ SELECT sUserId, sPAN FROM tblWAUser WHERE sUserId = p_user AND sGroupId = p_group $$;

CREATE FUNCTION stp_WACheckSession(p_session text, p_template text, p_product text) RETURNS boolean LANGUAGE sql AS
$$ SELECT EXISTS (SELECT 1 FROM tblWASession WHERE sSessionId = p_session AND dExpiry > now()) $$;

-- ===== ODIN =====
CREATE TABLE tblODINDealer (sUserId text, sGroupId text, sDealerCode text, sGroupCode text, nBeneficiaryAccountNumber text);
CREATE TABLE tblODINFundsView (sUserId text, sGroupId text, nPeriodicity int, nAmount numeric, nMarketSegmentId int);
CREATE TABLE tblODINAdvancedFundsView (sUserId text, sGroupId text, nPeriodicity int, sDescription text, nAmount numeric);
CREATE TABLE tblODINStockWatch (sUserId text, sGroupId text, sDescription text, nTrading numeric, nIPO numeric, nMF numeric);
CREATE TABLE tblRMSRequest (sTranReqId text, sUserId text, sGroupId text, nTransactionTypeId int);

CREATE FUNCTION stp_GetDealerCodeDetails(p_user text, p_group text) RETURNS TABLE (sDealerCode text, sGroupCode text) LANGUAGE sql AS
$$ SELECT sDealerCode, sGroupCode FROM tblODINDealer WHERE sUserId = p_user AND sGroupId = p_group $$;

CREATE FUNCTION stp_GetODINDPGatewayDetails(p_extra text, p_user text, p_group text) RETURNS TABLE (nBeneficiaryAccountNumber text) LANGUAGE sql AS
$$ SELECT nBeneficiaryAccountNumber FROM tblODINDealer WHERE sUserId = p_user AND sGroupId = p_group AND nBeneficiaryAccountNumber IS NOT NULL $$;

-- Called by the RMS stand-in once it has processed a fund-view request.
CREATE FUNCTION stp_RMSMarkRequestProcessed(p_request text, p_user text, p_group text) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tblRMSRequest VALUES (p_request, p_user, p_group, 1) $$;

CREATE FUNCTION stp_GetTransactionTypeId(p_request text) RETURNS int LANGUAGE sql AS
$$ SELECT nTransactionTypeId FROM tblRMSRequest WHERE sTranReqId = p_request LIMIT 1 $$;

CREATE FUNCTION stp_RMSBasedFundsViewForAll(p_user text, p_group text) RETURNS TABLE (nPeriodicity int, nAmount numeric) LANGUAGE sql AS
$$ SELECT nPeriodicity, nAmount FROM tblODINFundsView WHERE sUserId = p_user AND sGroupId = p_group ORDER BY 1 $$;

CREATE FUNCTION stp_GetSegmentForMarginReport(p_user text, p_group text) RETURNS TABLE (nPeriodicity int, nMarketSegmentId int) LANGUAGE sql AS
$$ SELECT nPeriodicity, nMarketSegmentId FROM tblODINFundsView WHERE sUserId = p_user AND sGroupId = p_group ORDER BY 1 $$;

CREATE FUNCTION stp_GetAdvancedFundsView(p_user text, p_group text, p_periodicity bigint) RETURNS TABLE (nPeriodicity int, sDescription text, nAmount numeric) LANGUAGE sql AS
$$ SELECT nPeriodicity, sDescription, nAmount FROM tblODINAdvancedFundsView WHERE sUserId = p_user AND sGroupId = p_group AND nPeriodicity = p_periodicity $$;

-- ODIN's side of a release's withdrawal (negative rupees): lowers the client's funds view (product code 1) and the
-- stock-watch amount that becomes the product's trading balance (1: For Allocation/Withdrawal, 7: For Trading IPO, 8: MF).
CREATE FUNCTION stp_RMSFundWithdrawal(p_ref text, p_user text, p_group text, p_product_code text, p_amount numeric) RETURNS text LANGUAGE sql AS
$$ UPDATE tblODINFundsView SET nAmount = nAmount + p_amount WHERE sUserId = p_user AND sGroupId = p_group AND p_product_code = '1';
   UPDATE tblODINStockWatch SET nTrading = nTrading + CASE WHEN p_product_code = '1' AND sDescription IN ('For Allocation/Withdrawal', 'For Transfer to MF/IPO/Withdrawal') THEN p_amount ELSE 0 END,
       nIPO = nIPO + CASE WHEN p_product_code = '7' AND sDescription = 'For Trading' THEN p_amount ELSE 0 END,
       nMF = nMF + CASE WHEN p_product_code = '8' AND sDescription = 'For Trading' THEN p_amount ELSE 0 END
    WHERE sUserId = p_user AND sGroupId = p_group;
   SELECT 'Y' $$;

CREATE FUNCTION stp_RMSBasedStockWatchAndFundsView(p_user text, p_group text) RETURNS TABLE (sUserId text, sDescription text, nTrading numeric, nIPO numeric, nMF numeric) LANGUAGE sql AS
$$ SELECT sUserId, sDescription, nTrading, nIPO, nMF FROM tblODINStockWatch WHERE sUserId = p_user AND sGroupId = p_group $$;
