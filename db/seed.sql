-- Demo broker: users, accounts, sessions, banks (their addresses are the stand-ins on 127.0.0.1:5080), merchants and funds.
INSERT INTO tblUniqueId VALUES (12, 100000000000), (9, 100000000);

INSERT INTO tblBank (sBankId, sBankURL) SELECT b, 'http://127.0.0.1:5080/bank/pay' FROM unnest(ARRAY['HDFC', 'SBI', 'IOB', 'CITI', 'HDFCEPI',
    'UCOHOLDSYNC', 'FED', 'PNBDIRECT', 'TMB', 'BILL', 'TECHVIEW', 'TECHVIEW1', 'OBCHOLD', 'CBIHOLD', 'SIBHOLD', 'INDIANHOLD', 'UBIHOLD', 'BOMHOLD', 'ANDHRA',
    'HDFCS2S', 'INGHOLD', 'UPIATOM', 'UPIHDFC', 'UPIPAYTM', 'PAYTM', 'UPIPAYU', 'PAYU', 'RAZORPAY', 'UPIRAZORPAY']) b;
INSERT INTO tblBank VALUES ('INDIAN', 'http://127.0.0.1:5080/bank/pay', 'http://127.0.0.1:8080/PaymentGateway/ResponseINDIAN.aspx', NULL),
    ('PNBHOLD', 'http://127.0.0.1:5080/bank/pay', NULL, 'http://127.0.0.1:5080/pnb/reconcile'),
    ('ATOMPG', 'http://127.0.0.1:5080/atom/token', NULL, NULL), ('ATOMPGDC', 'http://127.0.0.1:5080/atom/token', NULL, NULL),
    ('BOB', 'http://127.0.0.1:5080/bob/lien', NULL, NULL), ('AXISHOLD', 'http://127.0.0.1:5080/axis/lien', NULL, NULL);

-- Member passwords are Triple DES encrypted with NETNET_ENCRYPTION_KEY (atompass, upipass, rzp_test_secret, pnbpass).
INSERT INTO tblBankMerchant (sBankId, sProductId, sMemberLoginId, sMemberPassword, sATOMRequestHASHKey, sATOMResponseHASHKey, sBankURL, sReturnURL, sMerchantVPA, sMerchantId, sMerchantName) VALUES
    ('ATOMPG', '1', 'ATOMLOGIN', 'oE42QqpMYbDVDb0JhUY0PA==', 'atom-request-key', 'atom-response-key', NULL, NULL, NULL, NULL, NULL),
    ('ATOMPG', '101', 'ATOMLOGIN', 'oE42QqpMYbDVDb0JhUY0PA==', 'atom-request-key', 'atom-response-key', NULL, NULL, NULL, NULL, NULL),
    ('ATOMPGDC', '1', 'ATOMLOGIN', 'oE42QqpMYbDVDb0JhUY0PA==', 'atom-request-key', 'atom-response-key', NULL, NULL, NULL, NULL, NULL),
    ('PNBHOLD', '1', 'PNBMEMBER', '6nl2lfaNp9Y=', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('UPIATOM', '1', 'UPIATOMMID', 'fWUstCmvHLI=', 'upi-request-key', 'upi-response-key', 'http://127.0.0.1:5080/bank/pay', 'http://127.0.0.1:8080/PaymentGateway/ResponseUPI.aspx', NULL, NULL, NULL),
    ('UPIHDFC', '1', 'UPIHDFCMID', 'fWUstCmvHLI=', NULL, NULL, 'http://127.0.0.1:5080/bank/pay', 'http://127.0.0.1:8080/PaymentGateway/ResponseUPI.aspx', 'broker@hdfcbank', NULL, NULL),
    ('UPIPAYTM', '1', 'PAYTMMID', 'fWUstCmvHLI=', 'paytm-key', NULL, 'http://127.0.0.1:5080/bank/pay', 'http://127.0.0.1:8080/PaymentGateway/ResponsePAYTM.aspx', NULL, NULL, NULL),
    ('PAYTM', '1', 'PAYTMMID', 'fWUstCmvHLI=', 'paytm-key', NULL, 'http://127.0.0.1:5080/bank/pay', 'http://127.0.0.1:8080/PaymentGateway/ResponsePAYTM.aspx', NULL, NULL, NULL),
    ('UPIPAYU', '1', 'PAYUMID', 'fWUstCmvHLI=', 'payu-salt', NULL, 'http://127.0.0.1:5080/bank/pay', 'http://127.0.0.1:8080/PaymentGateway/ResponsePAYU.aspx', NULL, NULL, NULL),
    ('PAYU', '1', 'PAYUMID', 'fWUstCmvHLI=', 'payu-salt', NULL, 'http://127.0.0.1:5080/bank/pay', 'http://127.0.0.1:8080/PaymentGateway/ResponsePAYU.aspx', NULL, NULL, NULL),
    ('RAZORPAY', '1', 'rzp_test_key', 'yuaeD59z26VFDXjy5Ssx0Q==', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('UPIRAZORPAY', '1', 'rzp_test_key', 'yuaeD59z26VFDXjy5Ssx0Q==', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    ('IOB', '1', NULL, NULL, NULL, NULL, NULL, 'http://127.0.0.1:8080/PaymentGateway/ResponseIOB.aspx', NULL, 'IOBMERCHANT1', 'Demo Broker'),
    ('HDFCEPI', '1', 'hdfcepi-checksum-key', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);

-- Product 1 (NSE) and the others have periodicities; product 5 (MCX) has none.
INSERT INTO tblPGPeriodicityMapping VALUES ('1', 1), ('1', 2), ('2', 1), ('3', 2), ('7', 7), ('8', 8), ('101', 1);
INSERT INTO tblMarketSegmentMapping VALUES ('101', 1, '1'), ('101', 2, '3'), ('101', 5, '5');
INSERT INTO tblUPIApplicationMapping VALUES ('NETNET', 'M01', 'NN'), ('WAVE', 'M01', 'WV');
INSERT INTO tblMessage VALUES ('PG05', 'PG05: A hold with the bank is pending; release it before a new hold'),
    ('PG06', 'PG06: Amount marked for Release is greater than the journal amount'),
    ('PG39', 'PG39: Amount marked for Release is greater than the available balance'),
    ('PG40', 'PG40: Amount marked for Release is greater than the amount transferred today'),
    ('PG41', 'PG41: Error occurred while withdrawing Amount');

-- U1001 and U3003 have an integrated manager (10.5), U2002 goes through the RMS queue (9.0).
INSERT INTO tblWAUser VALUES
    ('U1001', 'G1', 'Asha Rao', 'ASHA1', 'GC1', '9876543210', 'asha@example.com', '10.5', true, true, 1, '1,2', 'ABCDE1234F'),
    ('U2002', 'G1', 'Ravi Kumar', 'RAVI2', 'GC1', '9876500002', 'ravi@example.com', '9.0', true, false, 1, '1', 'BCDEF2345G'),
    ('U3003', 'G1', 'Meena Iyer', 'MEENA3', 'GC1', '9876500003', 'meena@example.com', '10.5', true, true, 1, '1', 'CDEFG3456H');
INSERT INTO tblWAUserBank VALUES
    ('U1001', 'G1', '50100011112222', 'HDFC Bank', 'HDFC0000001'),
    ('U1001', 'G1', '30200033334444', 'State Bank of India', 'SBIN0000002'),
    ('U1001', 'G1', '40500077778888', 'Punjab National Bank', 'PUNB0000003'),
    ('U1001', 'G1', '99900011110000', 'Unknown Co-op Bank', 'UCOB0000009'),
    ('U2002', 'G1', '60300055556666', 'Bank of Baroda', 'BARB0000004'),
    ('U2002', 'G1', '70100099990000', 'HDFC Bank', 'HDFC0000005'),
    ('U3003', 'G1', '80100012340000', 'HDFC Bank', 'HDFC0000006');
INSERT INTO tblWASession VALUES ('SESS-LIVE-1001', 'U1001', '2099-12-31'), ('SESS-LIVE-2002', 'U2002', '2099-12-31'), ('SESS-LIVE-3003', 'U3003', '2099-12-31'),
    ('SESS-EXPIRED', 'U1001', '2020-01-01');

INSERT INTO tblODINDealer VALUES ('U1001', 'G1', 'D1001', 'GC1', '1203320000012345'), ('U2002', 'G1', 'D2002', 'GC1', NULL), ('U3003', 'G1', 'D3003', 'GC1', NULL);
INSERT INTO tblODINFundsView VALUES ('U1001', 'G1', 1, 2000, 1), ('U1001', 'G1', 2, 5000, 2), ('U2002', 'G1', 1, 2000, 1), ('U2002', 'G1', 2, 5000, 2),
    ('U3003', 'G1', 1, 2000, 1), ('U3003', 'G1', 2, 5000, 2);
INSERT INTO tblODINStockWatch VALUES ('U1001', 'G1', 'For Trading', 0, 1000, 1000), ('U1001', 'G1', 'For Allocation/Withdrawal', 2000, 0, 0),
    ('U2002', 'G1', 'For Trading', 0, 1000, 1000), ('U2002', 'G1', 'For Allocation/Withdrawal', 2000, 0, 0),
    ('U3003', 'G1', 'For Trading', 0, 0, 0), ('U3003', 'G1', 'For Allocation/Withdrawal', 300, 0, 0);
INSERT INTO tblODINAdvancedFundsView VALUES ('U1001', 'G1', 1, 'Opening Balance', 1500), ('U1001', 'G1', 1, 'Cash Deposit', 500),
    ('U2002', 'G1', 1, 'Opening Balance', 1500), ('U2002', 'G1', 1, 'Cash Deposit', 500);
INSERT INTO tblUploadedRelease VALUES ('U2002', 'G1', 'BOB', to_char(current_date, 'YYYYMMDD')::bigint, 500),
    ('U1001', 'G1', 'BOB', to_char(current_date, 'YYYYMMDD')::bigint, 500);
