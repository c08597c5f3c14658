-- Seed rows of the AS-8X enterprise database (the QuataVik service's DBService).
-- Armenian text is stored 8-bit (ArmSCII-8). Users: 5 Anna (approver), 6 Lilit (approver), 8 Gor (sender).

INSERT INTO PARAMS (fPARID, fVALUE) VALUES ('COMPANYNAME', 'QuataVik Trading CJSC'), ('CHANGEVER', '8.2.417'), ('MAILSENDMETHOD', '1');
INSERT INTO USERPARAMS (fSUID, fPARID, fVALUE) VALUES (5, 'EMAILADDRESS', 'anna@quatavik.example'), (6, 'EMAILADDRESS', 'lilit@quatavik.example'),
    (8, 'EMAILADDRESS', 'gor@quatavik.example');

INSERT INTO SYSDEF (fSYSTYPE, fNAME, fCAPTION, fECAPTION) VALUES (4, 'USERS', 'Users', 'Users'),
    (0, 'PurchReq', '¶ÝÙ³Ý Ñ³Ûï', 'Purchase request'), (0, 'IODemReq', 'Ü»ñùÇÝ Ñ³Ûï', 'Internal request'),
    (0, 'CnCont', 'ä³ÛÙ³Ý³·Çñ', 'Contract'), (0, 'RecTaxAc', 'êï³óí³Í Ñ³ßÇí-³åñ³Ýù³·Çñ', 'Received tax invoice'),
    (0, 'SOOrder', '¶ÝÙ³Ý å³ïí»ñ', 'Purchase order');

INSERT INTO TREES (fTREEID, fCODE, fNAME, fENAME) VALUES
    ('USERS', '5', '²ÝÝ³ ä»ïñáëÛ³Ý', 'Anna Petrosyan'),
    ('USERS', '6', 'ÈÇÉÇÃ Ð³ÏáµÛ³Ý', 'Lilit Hakobyan'),
    ('USERS', '8', '¶áé Ø³ÝáõÏÛ³Ý', 'Gor Manukyan'),
    ('ApprStat', '0', 'êå³ëáõÙ ¿', 'Waiting'),
    ('ApprStat', '1', 'Ð³ëï³ïí³Í', 'Approved'),
    ('ApprEvnt', '01', 'àõÕ³ñÏí»É ¿ Ñ³ëï³ïÙ³Ý', 'Sent to approval'),
    ('ApprEvnt', '02', 'Ð³ëï³ï»É ¿', 'User approved'),
    ('ApprEvnt', '04', 'Ø»ñÅ»É ¿', 'User rejected'),
    ('ApprEvnt', '05', '²Ýó»É ¿ Ñ³çáñ¹ ÷áõÉ', 'Moved to next stage'),
    ('ApprEvnt', '06', 'öáõÉÝ ³í³ñïí³Í ¿', 'Stage completed'),
    ('ApprEvnt', '08', 'Ð³ëï³ïí³Í ¿', 'Approved'),
    ('ApprEvnt', '09', 'Ø»ñÅí³Í ¿', 'Rejected'),
    ('ApprDocs', 'PurchReq', '¶ÝÙ³Ý Ñ³Ûï', 'Purchase request'),
    ('ApprDocs', 'IODemReq', 'Ü»ñùÇÝ Ñ³Ûï', 'Internal request'),
    ('ApprDocs', 'CnCont', 'ä³ÛÙ³Ý³·Çñ', 'Contract'),
    ('DocAppSt', '0', 'âÑ³ëï³ïí³Í', 'Not approved'),
    ('DocAppSt', '1', 'Ð³ëï³ïÙ³Ý ÁÝÃ³óùáõÙ', 'Approving'),
    ('DocAppSt', '2', 'Ð³ëï³ïí³Í', 'Approved'),
    ('DocAppSt', '3', 'Ø»ñÅí³Í', 'Rejected'),
    ('Division', '01', '¶ÉË³Ù³ë³ÛÇÝ ·ñ³ë»ÝÛ³Ï', 'Head office'),
    ('Budget', 'B24', '´Ûáõç» 2024', 'Budget 2024'),
    ('BItem', 'OFF', '¶ñ³ë»ÝÛ³Ï³ÛÇÝ Í³Ëë»ñ', 'Office expenses'),
    ('Priority', '1', '´³ñÓñ', 'High');

INSERT INTO VFORNEWEMP (fTABLENUMBER, fNAME, fENAME) VALUES ('00012', '²ÝÝ³ ä»ïñáëÛ³Ý', 'Anna Petrosyan'), ('00051', '¶áé Ø³ÝáõÏÛ³Ý', 'Gor Manukyan');
INSERT INTO MATERIALS (fISN, fCODE, fNAME, fENAME, fQNTUNIT, fQNTUNITBRIEF, fQNTUNITEBRIEF, fPRICE) VALUES
    (9101, 'MT001', 'ÂáõÕÃ A4', 'Paper A4', '001', 'ïáõ÷', 'box', 2500),
    (9102, 'MT002', 'îáÝ»ñ', 'Toner', '002', 'Ñ³ï', 'pcs', 18000);

INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES
    ('Currency', 'Currency', 'AMD', 0, 'Ð³ÛÏ³Ï³Ý ¹ñ³Ù', 'Armenian dram', '1AMD051'),
    ('Currency', 'Currency', 'USD', 0, 'US dollar', 'US dollar', '0USD840'),
    ('Currency', 'Currency', 'EUR', 0, 'Euro', 'Euro', '0EUR978'),
    ('MTDepart', 'MTDepart', 'D01', 0, 'Ø³ï³Ï³ñ³ñÙ³Ý µ³ÅÇÝ', 'Supply department', ''),
    ('Services', 'Services', 'SRV01', 0, '²é³ùáõÙ', 'Delivery', 'srv   '),
    ('Material', 'Material', 'MT001', 9101, 'ÂáõÕÃ A4', 'Paper A4', ''),
    ('Material', 'Material', 'MT002', 9102, 'îáÝ»ñ', 'Toner', ''),
    ('PurchReq', 'PurchReq', 'PR-0001', 7001, 'Office paper', '', '20240520                     1100                           '),
    ('SOBase', 'PurchReq', 'PR-0001', 7001, 'Office paper', '', '                                            0000            '),
    ('IODemReq', 'IODemReq', 'IR-0001', 7002, 'Toner for printers', '', '20240521                                 11                 0         '),
    ('SOBase', 'IODemReq', 'IR-0001', 7002, 'Toner for printers', '', '                                            0000            '),
    ('ReserveBase', 'IODemReq', 'IR-0001', 7002, 'Toner for printers', '', '                                            000             '),
    ('CnCont', 'CnCont', 'C-0001', 7003, 'Cleaning services', '', ''),
    ('AppSch', 'AppSch', 'PRSCH', 7101, '¶ÝÙ³Ý Ñ³Ûï»ñÇ Ñ³ëï³ïáõÙ', 'Purchase request approval', ''),
    ('AppSch', 'AppSch', 'IRSCH', 7102, 'Ü»ñùÇÝ Ñ³Ûï»ñÇ Ñ³ëï³ïáõÙ', 'Internal request approval', ''),
    ('AppSch', 'AppSch', 'CNSCH', 7103, 'ä³ÛÙ³Ý³·ñ»ñÇ Ñ³ëï³ïáõÙ', 'Contract approval', ''),
    ('AppStage', 'AppStage', 'PRST1', 0, '¶ÝáõÙÝ»ñÇ Õ»Ï³í³ñ', 'Head of purchasing', ''),
    ('AppStage', 'AppStage', 'IRST1', 0, '´³ÅÝÇ Õ»Ï³í³ñ', 'Head of department', ''),
    ('AppStage', 'AppStage', 'IRST2', 0, 'üÇÝ³Ýë³Ï³Ý ïÝûñ»Ý', 'Finance director', ''),
    ('AppStage', 'AppStage', 'CNST1', 0, 'Æñ³í³µ³Ý', 'Lawyer', '');

-- documents waiting for approval, sent by user 8
INSERT INTO DOCS (fISN, fNAME, fSTATE, fNEXTTRANS, fBODY, fCREATIONDATE, fCREATORSUID) VALUES
    (7001, 'PurchReq', 1, 3, 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'DATE:20240520' || char(13, 10) || 'DOCNUM:PR-0001' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'BUDGET:B24' || char(13, 10) || 'BITEM:OFF' || char(13, 10) || 'EXPCENTER:D01' || char(13, 10) || 'REQPERS:00051' || char(13, 10) || 'DUEDATE:20240630' || char(13, 10) || 'PRIORITY:1' || char(13, 10) || 'COMMENT:Office paper' || char(13, 10) || 'ISCMPLMT:0' || char(13, 10) || 'ISCMPLS:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'MTSUMALL:25000' || char(13, 10) || 'SRVSUMALL:5000' || char(13, 10) || '', '2024-05-20 11:00:00.000', 8),
    (7002, 'IODemReq', 1, 2, 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'DATE:20240521' || char(13, 10) || 'DOCNUM:IR-0001' || char(13, 10) || 'BUDGET:B24' || char(13, 10) || 'BITEM:OFF' || char(13, 10) || 'REQUESTER:D01' || char(13, 10) || 'REQPERS:00012' || char(13, 10) || 'DAYTODUE:10' || char(13, 10) || 'DUEDATE:20240531' || char(13, 10) || 'PRIORITY:1' || char(13, 10) || 'COMMENT:Toner for printers' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'CUR:AMD' || char(13, 10) || '', '2024-05-21 12:00:00.000', 8),
    (7003, 'CnCont', 1, 1, 'CODE:C-0001' || char(13, 10) || 'STATE:1' || char(13, 10) || 'NAME:Cleaning services' || char(13, 10) || 'INTCODE:CL-24' || char(13, 10) || 'ENAME:Cleaning services' || char(13, 10) || 'PARTNER:P0007' || char(13, 10) || 'VATTYPE:1' || char(13, 10) || 'STARTDATE:20240601' || char(13, 10) || 'ENDDATE:20250531' || char(13, 10) || 'TYPECNTR:B' || char(13, 10) || 'GROUP:01' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'PROJECT:' || char(13, 10) || 'OTHERGROUP:' || char(13, 10) || 'AGREESUM:1200000' || char(13, 10) || 'DEBTLIMIT:300000' || char(13, 10) || 'PERIODLIM:30' || char(13, 10) || 'RESP:00012' || char(13, 10) || 'SIGNEDDEP:01' || char(13, 10) || 'LOCATION:Yerevan' || char(13, 10) || 'REMINDER:5' || char(13, 10) || 'CLOSED:0' || char(13, 10) || 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'VALDATE:' || char(13, 10) || 'DATECLOSED:' || char(13, 10) || 'PSETTLACC:1930012345670100' || char(13, 10) || 'OURSETTLACC:1570098765430100' || char(13, 10) || 'EXPACCRL:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || '', '2024-05-22 13:00:00.000', 8),
    (7101, 'AppSch', 1, 1, 'NTFAPPR:0' || char(13, 10) || 'NTFSA:1' || char(13, 10) || 'NTFCA:0' || char(13, 10) || 'NTFADDA:' || char(13, 10) || 'NTFSR:1' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1),
    (7102, 'AppSch', 1, 1, 'NTFAPPR:1' || char(13, 10) || 'NTFSA:0' || char(13, 10) || 'NTFCA:0' || char(13, 10) || 'NTFADDA:' || char(13, 10) || 'NTFSR:0' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1),
    (7103, 'AppSch', 1, 1, 'NTFAPPR:0' || char(13, 10) || 'NTFSA:1' || char(13, 10) || 'NTFCA:1' || char(13, 10) || 'NTFADDA:legal@quatavik.example' || char(13, 10) || 'NTFSR:0' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1);

INSERT INTO DOCSG (fISN, fGRID, fROW, fCOL, fVALUE) VALUES
    (7001, 'MTLIST', 1, 'CODE', 'MT001'),
    (7001, 'MTLIST', 1, 'NAME', 'Paper A4'),
    (7001, 'MTLIST', 1, 'MEASURE', 'box'),
    (7001, 'MTLIST', 1, 'QUANTITY', '10'),
    (7001, 'MTLIST', 1, 'PRICE', '2500'),
    (7001, 'MTLIST', 1, 'SUM', '25000'),
    (7001, 'MTLIST', 1, 'DESCR', 'A4 80 g'),
    (7001, 'MTLIST', 1, 'DUEDATE', '20240630'),
    (7001, 'SRVLIST', 1, 'CODE', 'SRV01'),
    (7001, 'SRVLIST', 1, 'NAME', 'Delivery'),
    (7001, 'SRVLIST', 1, 'MEASURE', 'srv'),
    (7001, 'SRVLIST', 1, 'QUANTITY', '1'),
    (7001, 'SRVLIST', 1, 'PRICE', '5000'),
    (7001, 'SRVLIST', 1, 'SUM', '5000'),
    (7001, 'SRVLIST', 1, 'DUEDATE', '20240630'),
    (7002, 'ORDERLIST', 1, 'CODE', 'MT002'),
    (7002, 'ORDERLIST', 1, 'NAME', 'Toner'),
    (7002, 'ORDERLIST', 1, 'MEASURE', 'pcs'),
    (7002, 'ORDERLIST', 1, 'QUANTITY', '2'),
    (7002, 'ORDERLIST', 1, 'COST', '18000'),
    (7002, 'ORDERLIST', 1, 'SUM', '36000'),
    (7002, 'ORDERLIST', 1, 'DESCR', 'For printers'),
    (7101, 'APPRSTAGES', 1, 'NUMBER', '1'),
    (7101, 'APPRSTAGES', 1, 'CODE', 'PRST1'),
    (7101, 'DOCTYPES', 1, 'CODE', 'PurchReq'),
    (7102, 'APPRSTAGES', 1, 'NUMBER', '1'),
    (7102, 'APPRSTAGES', 1, 'CODE', 'IRST1'),
    (7102, 'APPRSTAGES', 2, 'NUMBER', '2'),
    (7102, 'APPRSTAGES', 2, 'CODE', 'IRST2'),
    (7102, 'DOCTYPES', 1, 'CODE', 'IODemReq'),
    (7103, 'APPRSTAGES', 1, 'NUMBER', '1'),
    (7103, 'APPRSTAGES', 1, 'CODE', 'CNST1'),
    (7103, 'DOCTYPES', 1, 'CODE', 'CnCont'),
    (7201, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7201, 'APPROVERS', 1, 'CODE', '5'),
    (7202, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7202, 'APPROVERS', 1, 'CODE', '5'),
    (7203, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7203, 'APPROVERS', 1, 'CODE', '6'),
    (7204, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7204, 'APPROVERS', 1, 'CODE', '5');
INSERT INTO APPRSTAGEUSERS (fSTAGECODE, fSUBSTAGEISN, fSUID, fRAPPRCOUNT) VALUES
    ('PRST1', 7201, '5', 1), ('IRST1', 7202, '5', 1), ('IRST2', 7203, '6', 1), ('CNST1', 7204, '5', 1);
INSERT INTO APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT, fDATESENT) VALUES
    (7001, 'PRSCH', 'PRST1', 8, 'PR-0001', '2024-05-20 00:00:00.000', 30000, 'Office paper', '2024-05-20 11:05:00.000'),
    (7002, 'IRSCH', 'IRST1', 8, 'IR-0001', '2024-05-21 00:00:00.000', 36000, 'Toner for printers', '2024-05-21 12:05:00.000'),
    (7003, 'CNSCH', 'CNST1', 8, 'C-0001', '2024-06-01 00:00:00.000', 1200000, 'Cleaning services', '2024-05-22 13:05:00.000');
INSERT INTO APPRSTAGESTATUS (fISN, fSUID, fRESPONSE, fAPPROVERID) VALUES (7001, '5', '0', NULL), (7002, '5', '0', NULL), (7003, '5', '0', NULL);
INSERT INTO APPRLOG (fISN, fSUID, fACTION, fCOMMENT, fCOMPNAME, fDATE) VALUES
    (7001, 8, '01', 'Office paper', 'PC-GOR', '2024-05-20 11:05:00.000'), (7002, 8, '01', 'Toner for printers', 'PC-GOR', '2024-05-21 12:05:00.000'),
    (7003, 8, '01', 'Cleaning services', 'PC-GOR', '2024-05-22 13:05:00.000');

-- document definitions (SYSDEF.fDESCR): fields (REKVIZIT) and grids (GRID/COLUMN) with their types
UPDATE SYSDEF SET fDESCR = 'DOCUMENT{NAME=PurchReq;CAPTION=¶ÝÙ³Ý Ñ³Ûï;ECAPTION=Purchase request;PAGE{NAME=P1;};REKVIZIT{NAME=DIVISION;CAPTION=êïáñ³µ³Å³ÝáõÙ;ECAPTION=Division;TYPE=Tree(Division);};REKVIZIT{NAME=DATE;CAPTION=²Ùë³ÃÇí;ECAPTION=Date;TYPE=Date;};REKVIZIT{NAME=DOCNUM;CAPTION=Ð³Ù³ñ;ECAPTION=Number;TYPE=C(20);};REKVIZIT{NAME=BUDGET;CAPTION=´Ûáõç»;ECAPTION=Budget;TYPE=Tree(Budget);};REKVIZIT{NAME=BITEM;CAPTION=´Ûáõç»ï³ÛÇÝ Ñá¹í³Í;ECAPTION=Budget item;TYPE=Tree(BItem);};REKVIZIT{NAME=EXPCENTER;CAPTION=Ì³Ëë»ñÇ Ï»ÝïñáÝ;ECAPTION=Expense center;TYPE=Folder(MTDepart,12);};REKVIZIT{NAME=REQPERS;CAPTION=Ð³Ûï³ïáõ;ECAPTION=Requester;TYPE=C(12);};REKVIZIT{NAME=CUR;CAPTION=²ñÅáõÛÃ;ECAPTION=Currency;TYPE=Folder(Currency,3);};REKVIZIT{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};REKVIZIT{NAME=PRIORITY;CAPTION=²é³çÝ³Ñ»ñÃáõÃÛáõÝ;ECAPTION=Priority;TYPE=Tree(Priority);};REKVIZIT{NAME=COMMENT;CAPTION=Ø»ÏÝ³µ³ÝáõÃÛáõÝ;ECAPTION=Comment;TYPE=C(150);};REKVIZIT{NAME=APPRSTATUS;CAPTION=Ð³ëï³ïÙ³Ý Ï³ñ·³íÇ×³Ï;ECAPTION=Approval status;TYPE=C(1);};REKVIZIT{NAME=CHECKEDSTATUS;CAPTION=êïáõ·í³Í;ECAPTION=Checked;TYPE=C(1);};GRID{NAME=MTLIST;CAPTION=ÜÛáõÃ»ñ;ECAPTION=Materials;COLUMN{NAME=CODE;CAPTION=Îá¹;ECAPTION=Code;TYPE=Folder(Material,30);};COLUMN{NAME=NAME;CAPTION=²Ýí³ÝáõÙ;ECAPTION=Name;TYPE=C(100);};COLUMN{NAME=MEASURE;CAPTION=â³÷Ù³Ý ÙÇ³íáñ;ECAPTION=Measure;TYPE=C(6);};COLUMN{NAME=QUANTITY;CAPTION=ø³Ý³Ï;ECAPTION=Quantity;TYPE=N(12,3);};COLUMN{NAME=PRICE;CAPTION=¶ÇÝ;ECAPTION=Price;TYPE=Summa;};COLUMN{NAME=SUM;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};COLUMN{NAME=DESCR;CAPTION=ÜÏ³ñ³·ñáõÃÛáõÝ;ECAPTION=Description;TYPE=C(50);};COLUMN{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};};GRID{NAME=SRVLIST;CAPTION=Ì³é³ÛáõÃÛáõÝÝ»ñ;ECAPTION=Services;COLUMN{NAME=CODE;CAPTION=Îá¹;ECAPTION=Code;TYPE=Folder(Services,12);};COLUMN{NAME=NAME;CAPTION=²Ýí³ÝáõÙ;ECAPTION=Name;TYPE=C(100);};COLUMN{NAME=MEASURE;CAPTION=â³÷Ù³Ý ÙÇ³íáñ;ECAPTION=Measure;TYPE=C(6);};COLUMN{NAME=QUANTITY;CAPTION=ø³Ý³Ï;ECAPTION=Quantity;TYPE=N(12,3);};COLUMN{NAME=PRICE;CAPTION=¶ÇÝ;ECAPTION=Price;TYPE=Summa;};COLUMN{NAME=SUM;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};COLUMN{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};};};SCRIPT{};' WHERE fSYSTYPE = 0 AND fNAME = 'PurchReq';
UPDATE SYSDEF SET fDESCR = 'DOCUMENT{NAME=IODemReq;CAPTION=Ü»ñùÇÝ Ñ³Ûï;ECAPTION=Internal request;PAGE{NAME=P1;};REKVIZIT{NAME=DIVISION;CAPTION=êïáñ³µ³Å³ÝáõÙ;ECAPTION=Division;TYPE=Tree(Division);};REKVIZIT{NAME=DATE;CAPTION=²Ùë³ÃÇí;ECAPTION=Date;TYPE=Date;};REKVIZIT{NAME=DOCNUM;CAPTION=Ð³Ù³ñ;ECAPTION=Number;TYPE=C(20);};REKVIZIT{NAME=BUDGET;CAPTION=´Ûáõç»;ECAPTION=Budget;TYPE=Tree(Budget);};REKVIZIT{NAME=BITEM;CAPTION=´Ûáõç»ï³ÛÇÝ Ñá¹í³Í;ECAPTION=Budget item;TYPE=Tree(BItem);};REKVIZIT{NAME=REQUESTER;CAPTION=ä³Ñ³ÝçáÕ;ECAPTION=Requester;TYPE=Folder(MTDepart,12);};REKVIZIT{NAME=REQPERS;CAPTION=Ð³Ûï³ïáõ;ECAPTION=Requester;TYPE=C(12);};REKVIZIT{NAME=COMMENT;CAPTION=Ø»ÏÝ³µ³ÝáõÃÛáõÝ;ECAPTION=Comment;TYPE=C(150);};REKVIZIT{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};REKVIZIT{NAME=PRIORITY;CAPTION=²é³çÝ³Ñ»ñÃáõÃÛáõÝ;ECAPTION=Priority;TYPE=Tree(Priority);};REKVIZIT{NAME=APPRSTATUS;CAPTION=Ð³ëï³ïÙ³Ý Ï³ñ·³íÇ×³Ï;ECAPTION=Approval status;TYPE=C(1);};REKVIZIT{NAME=CHECKEDSTATUS;CAPTION=êïáõ·í³Í;ECAPTION=Checked;TYPE=C(1);};GRID{NAME=ORDERLIST;CAPTION=ä³ïí»ñÝ»ñ;ECAPTION=Orders;COLUMN{NAME=CODE;CAPTION=Îá¹;ECAPTION=Code;TYPE=Folder(Material,30);};COLUMN{NAME=NAME;CAPTION=²Ýí³ÝáõÙ;ECAPTION=Name;TYPE=C(100);};COLUMN{NAME=MEASURE;CAPTION=â³÷Ù³Ý ÙÇ³íáñ;ECAPTION=Measure;TYPE=C(6);};COLUMN{NAME=QUANTITY;CAPTION=ø³Ý³Ï;ECAPTION=Quantity;TYPE=N(12,3);};COLUMN{NAME=COST;CAPTION=²ñÅ»ù;ECAPTION=Cost;TYPE=Summa;};COLUMN{NAME=SUM;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};COLUMN{NAME=DESCR;CAPTION=ÜÏ³ñ³·ñáõÃÛáõÝ;ECAPTION=Description;TYPE=C(50);};};};SCRIPT{};' WHERE fSYSTYPE = 0 AND fNAME = 'IODemReq';
UPDATE SYSDEF SET fDESCR = 'DOCUMENT{NAME=CnCont;CAPTION=ä³ÛÙ³Ý³·Çñ;ECAPTION=Contract;PAGE{NAME=P1;};REKVIZIT{NAME=DIVISION;CAPTION=êïáñ³µ³Å³ÝáõÙ;ECAPTION=Division;TYPE=Tree(Division);};REKVIZIT{NAME=TYPECNTR;CAPTION=î»ë³Ï;ECAPTION=Type;TYPE=C(1);};REKVIZIT{NAME=CODE;CAPTION=Îá¹;ECAPTION=Code;TYPE=C(30);};REKVIZIT{NAME=NAME;CAPTION=²Ýí³ÝáõÙ;ECAPTION=Name;TYPE=C(150);};REKVIZIT{NAME=ENAME;CAPTION=²Ý·É. ³Ýí³ÝáõÙ;ECAPTION=English name;TYPE=C(150);};REKVIZIT{NAME=STARTDATE;CAPTION=êÏÇ½µ;ECAPTION=Start date;TYPE=Date;};REKVIZIT{NAME=ENDDATE;CAPTION=²í³ñï;ECAPTION=End date;TYPE=Date;};REKVIZIT{NAME=PARTNER;CAPTION=¶áñÍÁÝÏ»ñ;ECAPTION=Partner;TYPE=C(12);};REKVIZIT{NAME=CUR;CAPTION=²ñÅáõÛÃ;ECAPTION=Currency;TYPE=Folder(Currency,3);};REKVIZIT{NAME=AGREESUM;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};REKVIZIT{NAME=OTHERGROUP;CAPTION=²ÛÉ ËáõÙµ;ECAPTION=Other group;TYPE=C(12);};REKVIZIT{NAME=OTHERGROUP2;CAPTION=²ÛÉ ËáõÙµ 2;ECAPTION=Other group 2;TYPE=C(12);};REKVIZIT{NAME=RESP;CAPTION=ä³ï³ëË³Ý³ïáõ;ECAPTION=Responsible;TYPE=C(12);};REKVIZIT{NAME=SIGNEDDEP;CAPTION=êïáñ³·ñáÕ µ³ÅÇÝ;ECAPTION=Signed by;TYPE=C(12);};REKVIZIT{NAME=LOCATION;CAPTION=ì³Ûñ;ECAPTION=Location;TYPE=C(50);};REKVIZIT{NAME=VALDATE;CAPTION=ì³í»ñ ¿;ECAPTION=Valid till;TYPE=Date;};REKVIZIT{NAME=APPRSTATUS;CAPTION=Ð³ëï³ïÙ³Ý Ï³ñ·³íÇ×³Ï;ECAPTION=Approval status;TYPE=C(1);};REKVIZIT{NAME=CHECKEDSTATUS;CAPTION=êïáõ·í³Í;ECAPTION=Checked;TYPE=C(1);};};SCRIPT{};' WHERE fSYSTYPE = 0 AND fNAME = 'CnCont';
UPDATE SYSDEF SET fDESCR = 'DOCUMENT{NAME=RecTaxAc;CAPTION=êï³óí³Í Ñ³ßÇí-³åñ³Ýù³·Çñ;ECAPTION=Received tax invoice;PAGE{NAME=P1;};REKVIZIT{NAME=SUBMISSIONDATE;CAPTION=Ü»ñÏ³Û³óÙ³Ý ³Ùë³ÃÇí;ECAPTION=Submission date;TYPE=Date;};REKVIZIT{NAME=SUPPDATE;CAPTION=Ø³ï³Ï³ñ³ñÙ³Ý ³Ùë³ÃÇí;ECAPTION=Supply date;TYPE=Date;};REKVIZIT{NAME=TAXSERIA;CAPTION=ê»ñÇ³;ECAPTION=Series;TYPE=C(5);};REKVIZIT{NAME=TAXNUMBER;CAPTION=Ð³Ù³ñ;ECAPTION=Number;TYPE=C(10);};REKVIZIT{NAME=ADDITIONAL;CAPTION=Èñ³óáõóÇã;ECAPTION=Additional;TYPE=C(50);};REKVIZIT{NAME=SIGNINGDATE;CAPTION=êïáñ³·ñÙ³Ý ³Ùë³ÃÇí;ECAPTION=Signing date;TYPE=Date;};REKVIZIT{NAME=SIGNINGTIME;CAPTION=êïáñ³·ñÙ³Ý Å³Ù;ECAPTION=Signing time;TYPE=C(8);};REKVIZIT{NAME=SNAME;CAPTION=Ø³ï³Ï³ñ³ñ;ECAPTION=Supplier;TYPE=C(100);};REKVIZIT{NAME=APPRSTATUS;CAPTION=Ð³ëï³ïÙ³Ý Ï³ñ·³íÇ×³Ï;ECAPTION=Approval status;TYPE=C(1);};REKVIZIT{NAME=CHECKEDSTATUS;CAPTION=êïáõ·í³Í;ECAPTION=Checked;TYPE=C(1);};GRID{NAME=GOODS;CAPTION=²åñ³ÝùÝ»ñ;ECAPTION=Goods;COLUMN{NAME=PRNAME;CAPTION=²Ýí³ÝáõÙ;ECAPTION=Name;TYPE=C(100);};COLUMN{NAME=PRSUMALL;CAPTION=ÀÝ¹Ñ³Ýáõñ;ECAPTION=Total;TYPE=Summa;};COLUMN{NAME=PRCOUNT;CAPTION=ø³Ý³Ï;ECAPTION=Quantity;TYPE=N(12,3);};COLUMN{NAME=PRMEASURE;CAPTION=â³÷Ù³Ý ÙÇ³íáñ;ECAPTION=Measure;TYPE=C(6);};COLUMN{NAME=PRPRICE;CAPTION=¶ÇÝ;ECAPTION=Price;TYPE=Summa;};COLUMN{NAME=PRSUMVAT;CAPTION=²²Ð;ECAPTION=VAT;TYPE=Summa;};COLUMN{NAME=PRSUMMA;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};};};SCRIPT{};' WHERE fSYSTYPE = 0 AND fNAME = 'RecTaxAc';
UPDATE SYSDEF SET fDESCR = 'DOCUMENT{NAME=SOOrder;CAPTION=¶ÝÙ³Ý å³ïí»ñ;ECAPTION=Purchase order;PAGE{NAME=P1;};REKVIZIT{NAME=DATE;CAPTION=²Ùë³ÃÇí;ECAPTION=Date;TYPE=Date;};REKVIZIT{NAME=DOCNUM;CAPTION=Ð³Ù³ñ;ECAPTION=Number;TYPE=C(20);};REKVIZIT{NAME=SUPPLIER;CAPTION=Ø³ï³Ï³ñ³ñ;ECAPTION=Supplier;TYPE=C(12);};REKVIZIT{NAME=CUR;CAPTION=²ñÅáõÛÃ;ECAPTION=Currency;TYPE=Folder(Currency,3);};REKVIZIT{NAME=DOGOVOR;CAPTION=ä³ÛÙ³Ý³·Çñ;ECAPTION=Contract;TYPE=N(10,0);};REKVIZIT{NAME=COMMENT;CAPTION=Ø»ÏÝ³µ³ÝáõÃÛáõÝ;ECAPTION=Comment;TYPE=C(150);};REKVIZIT{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};REKVIZIT{NAME=SNAME;CAPTION=Ø³ï³Ï³ñ³ñÇ ³ÝáõÝ;ECAPTION=Supplier name;TYPE=C(100);};REKVIZIT{NAME=RPERSON;CAPTION=ä³ï³ëË³Ý³ïáõ;ECAPTION=Responsible;TYPE=C(12);};REKVIZIT{NAME=SUMNDS;CAPTION=²²Ð;ECAPTION=VAT;TYPE=Summa;};REKVIZIT{NAME=SUMALL;CAPTION=ÀÝ¹Ñ³Ýáõñ;ECAPTION=Total;TYPE=Summa;};REKVIZIT{NAME=REQUESTER;CAPTION=ä³Ñ³ÝçáÕ;ECAPTION=Requester;TYPE=Folder(MTDepart,12);};REKVIZIT{NAME=REQPERS;CAPTION=Ð³Ûï³ïáõ;ECAPTION=Requester;TYPE=C(12);};REKVIZIT{NAME=SRVSUMNDS;CAPTION=Ì³é³ÛáõÃÛáõÝÝ»ñÇ ²²Ð;ECAPTION=Services VAT;TYPE=Summa;};REKVIZIT{NAME=SRVSUMALL;CAPTION=Ì³é³ÛáõÃÛáõÝÝ»ñ;ECAPTION=Services total;TYPE=Summa;};REKVIZIT{NAME=ISCMPLMT;CAPTION=ÜÛáõÃ»ñÝ ³í³ñïí³Í »Ý;ECAPTION=Materials done;TYPE=Boolean;};REKVIZIT{NAME=ISCMPLS;CAPTION=Ì³é³ÛáõÃÛáõÝÝ»ñÝ ³í³ñïí³Í »Ý;ECAPTION=Services done;TYPE=Boolean;};REKVIZIT{NAME=APPRSTATUS;CAPTION=Ð³ëï³ïÙ³Ý Ï³ñ·³íÇ×³Ï;ECAPTION=Approval status;TYPE=C(1);};REKVIZIT{NAME=CHECKEDSTATUS;CAPTION=êïáõ·í³Í;ECAPTION=Checked;TYPE=C(1);};GRID{NAME=ORDERROWS;CAPTION=ÜÛáõÃ»ñ;ECAPTION=Materials;COLUMN{NAME=MTCODE;CAPTION=Îá¹;ECAPTION=Code;TYPE=Folder(Material,30);};COLUMN{NAME=SUM;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};COLUMN{NAME=COUNT;CAPTION=ø³Ý³Ï;ECAPTION=Quantity;TYPE=N(12,3);};COLUMN{NAME=SOUNITCODE;CAPTION=â³÷Ù³Ý ÙÇ³íáñ;ECAPTION=Measure;TYPE=Folder(QntUnit,3);};COLUMN{NAME=PRICE;CAPTION=¶ÇÝ;ECAPTION=Price;TYPE=Summa;};COLUMN{NAME=DESCR;CAPTION=ÜÏ³ñ³·ñáõÃÛáõÝ;ECAPTION=Description;TYPE=C(50);};COLUMN{NAME=ORDNUM;CAPTION=ÐÇÙù;ECAPTION=Base order;TYPE=C(20);};COLUMN{NAME=INGRPROW;CAPTION=ÊÙµÇ ïáÕ;ECAPTION=Group row;TYPE=N(5,0);};COLUMN{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};};GRID{NAME=SERVICES;CAPTION=Ì³é³ÛáõÃÛáõÝÝ»ñ;ECAPTION=Services;COLUMN{NAME=NAME;CAPTION=²Ýí³ÝáõÙ;ECAPTION=Name;TYPE=C(100);};COLUMN{NAME=CURSUM;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};COLUMN{NAME=QNTUNIT;CAPTION=â³÷Ù³Ý ÙÇ³íáñ;ECAPTION=Measure;TYPE=C(6);};COLUMN{NAME=COUNT;CAPTION=ø³Ý³Ï;ECAPTION=Quantity;TYPE=N(12,3);};COLUMN{NAME=PRICE;CAPTION=¶ÇÝ;ECAPTION=Price;TYPE=Summa;};COLUMN{NAME=CODE;CAPTION=Îá¹;ECAPTION=Code;TYPE=Folder(Services,12);};COLUMN{NAME=ORDNUM;CAPTION=ÐÇÙù;ECAPTION=Base order;TYPE=C(20);};COLUMN{NAME=INGRPROW;CAPTION=ÊÙµÇ ïáÕ;ECAPTION=Group row;TYPE=N(5,0);};COLUMN{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};};GRID{NAME=ORDGROWS;CAPTION=ÊÙµ³íáñí³Í ÝÛáõÃ»ñ;ECAPTION=Grouped materials;COLUMN{NAME=MTCODE;CAPTION=Îá¹;ECAPTION=Code;TYPE=Folder(Material,30);};COLUMN{NAME=MTNAME;CAPTION=²Ýí³ÝáõÙ;ECAPTION=Name;TYPE=C(100);};COLUMN{NAME=PRICE;CAPTION=¶ÇÝ;ECAPTION=Price;TYPE=Summa;};COLUMN{NAME=SOUNITCODE;CAPTION=ØÇ³íáñÇ Ïá¹;ECAPTION=Unit code;TYPE=Folder(QntUnit,3);};COLUMN{NAME=SOMEASURE;CAPTION=â³÷Ù³Ý ÙÇ³íáñ;ECAPTION=Measure;TYPE=C(6);};COLUMN{NAME=SOUSEFULDATE;CAPTION=äÇï³ÝÇáõÃÛáõÝ;ECAPTION=Useful till;TYPE=Date;};COLUMN{NAME=SOGROUP1;CAPTION=ÊáõÙµ 1;ECAPTION=Group 1;TYPE=C(12);};COLUMN{NAME=SOGROUP2;CAPTION=ÊáõÙµ 2;ECAPTION=Group 2;TYPE=C(12);};COLUMN{NAME=SOGROUP3;CAPTION=ÊáõÙµ 3;ECAPTION=Group 3;TYPE=C(12);};COLUMN{NAME=SONUMGROUP1;CAPTION=ÂÇí 1;ECAPTION=Number 1;TYPE=N(12,2);};COLUMN{NAME=SONUMGROUP2;CAPTION=ÂÇí 2;ECAPTION=Number 2;TYPE=N(12,2);};COLUMN{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};COLUMN{NAME=RPERSON;CAPTION=ä³ï³ëË³Ý³ïáõ;ECAPTION=Responsible;TYPE=C(12);};COLUMN{NAME=COUNT;CAPTION=ø³Ý³Ï;ECAPTION=Quantity;TYPE=N(12,3);};COLUMN{NAME=SUM;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};COLUMN{NAME=SUMNDS;CAPTION=²²Ð;ECAPTION=VAT;TYPE=Summa;};COLUMN{NAME=ROWID;CAPTION=îáÕ;ECAPTION=Row;TYPE=N(10,0);};};GRID{NAME=ORDSRVGROWS;CAPTION=ÊÙµ³íáñí³Í Í³é³ÛáõÃÛáõÝÝ»ñ;ECAPTION=Grouped services;COLUMN{NAME=CODE;CAPTION=Îá¹;ECAPTION=Code;TYPE=Folder(Services,12);};COLUMN{NAME=NAME;CAPTION=²Ýí³ÝáõÙ;ECAPTION=Name;TYPE=C(100);};COLUMN{NAME=QNTUNIT;CAPTION=â³÷Ù³Ý ÙÇ³íáñ;ECAPTION=Measure;TYPE=C(6);};COLUMN{NAME=PRICE;CAPTION=¶ÇÝ;ECAPTION=Price;TYPE=Summa;};COLUMN{NAME=COUNT;CAPTION=ø³Ý³Ï;ECAPTION=Quantity;TYPE=N(12,3);};COLUMN{NAME=SUM;CAPTION=¶áõÙ³ñ;ECAPTION=Sum;TYPE=Summa;};COLUMN{NAME=SUMNDS;CAPTION=²²Ð;ECAPTION=VAT;TYPE=Summa;};COLUMN{NAME=DUEDATE;CAPTION=Ä³ÙÏ»ï;ECAPTION=Due date;TYPE=Date;};COLUMN{NAME=RPERSON;CAPTION=ä³ï³ëË³Ý³ïáõ;ECAPTION=Responsible;TYPE=C(12);};COLUMN{NAME=ROWID;CAPTION=îáÕ;ECAPTION=Row;TYPE=N(10,0);};};};SCRIPT{};' WHERE fSYSTYPE = 0 AND fNAME = 'SOOrder';

-- received tax invoice 7004 and purchase order 7005, sent by user 8; the invoice waits for user 5
INSERT INTO DOCS (fISN, fNAME, fSTATE, fNEXTTRANS, fBODY, fCREATIONDATE, fCREATORSUID) VALUES
    (7004, 'RecTaxAc', 1, 1, 'SUBMISSIONDATE:20240525' || char(13, 10) || 'SUPPDATE:20240524' || char(13, 10) || 'TAXSERIA:A' || char(13, 10) || 'TAXNUMBER:1234567' || char(13, 10) || 'ADDITIONAL:' || char(13, 10) || 'SIGNINGDATE:20240525' || char(13, 10) || 'SIGNINGTIME:10:15' || char(13, 10) || 'SNAME:Paper World LLC' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'CHECKEDSTATUS:1' || char(13, 10) || '', '2024-05-25 10:30:00.000', 8),
    (7005, 'SOOrder', 1, 1, 'DATE:20240526' || char(13, 10) || 'DOCNUM:PO-0001' || char(13, 10) || 'SUPPLIER:P0007' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'DOGOVOR:7003' || char(13, 10) || 'COMMENT:Paper order' || char(13, 10) || 'DUEDATE:20240610' || char(13, 10) || 'SNAME:Paper World LLC' || char(13, 10) || 'RPERSON:00012' || char(13, 10) || 'SUMNDS:5000' || char(13, 10) || 'SUMALL:30000' || char(13, 10) || 'REQUESTER:D01' || char(13, 10) || 'REQPERS:00051' || char(13, 10) || 'SRVSUMNDS:0' || char(13, 10) || 'SRVSUMALL:0' || char(13, 10) || 'ISCMPLMT:0' || char(13, 10) || 'ISCMPLS:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'CHECKEDSTATUS:1' || char(13, 10) || '', '2024-05-26 09:00:00.000', 8),
    (7009, 'SOOrder', 1, 1, 'DATE:20240530' || char(13, 10) || 'DOCNUM:PO-0002' || char(13, 10) || 'SUPPLIER:P0007' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'DOGOVOR:' || char(13, 10) || 'COMMENT:Toner order' || char(13, 10) || 'DUEDATE:20240615' || char(13, 10) || 'SNAME:Paper World LLC' || char(13, 10) || 'RPERSON:00012' || char(13, 10) || 'SUMNDS:0' || char(13, 10) || 'SUMALL:0' || char(13, 10) || 'REQUESTER:D01' || char(13, 10) || 'REQPERS:00051' || char(13, 10) || 'SRVSUMNDS:0' || char(13, 10) || 'SRVSUMALL:0' || char(13, 10) || 'ISCMPLMT:0' || char(13, 10) || 'ISCMPLS:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'CHECKEDSTATUS:1' || char(13, 10) || '', '2024-05-30 09:00:00.000', 8),
    (7104, 'AppSch', 1, 1, 'NTFAPPR:0' || char(13, 10) || 'NTFSA:0' || char(13, 10) || 'NTFCA:0' || char(13, 10) || 'NTFADDA:' || char(13, 10) || 'NTFSR:0' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1),
    (7105, 'AppSch', 1, 1, 'NTFAPPR:0' || char(13, 10) || 'NTFSA:0' || char(13, 10) || 'NTFCA:0' || char(13, 10) || 'NTFADDA:' || char(13, 10) || 'NTFSR:0' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1);
INSERT INTO DOCSIM (fISN, fIMAGE, fVALUE) VALUES (7004, 'NOTES', X'EAEFE1F5B7BBC920B7DDBBF1C1');
INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES
    ('RecTaxAc', 'RecTaxAc', 'A1234567', 7004, 'Paper World LLC', '', '20240525                                                                                                                                                                                                                                 1      '),
    ('SOOrder', 'SOOrder', 'PO-0001', 7005, 'Paper order', '', '20240526               100              '),
    ('SOOrder', 'SOOrder', 'PO-0002', 7009, 'Toner order', '', '20240530               100              '),
    ('AppSch', 'AppSch', 'SOSCH', 7105, 'ä³ïí»ñÝ»ñÇ Ñ³ëï³ïáõÙ', 'Order approval', ''),
    ('AppStage', 'AppStage', 'SOST1', 0, '¶ÝáõÙÝ»ñÇ Õ»Ï³í³ñ', 'Head of purchasing', ''),
    ('AppSch', 'AppSch', 'RTSCH', 7104, 'Ð³ßÇíÝ»ñÇ Ñ³ëï³ïáõÙ', 'Invoice approval', ''),
    ('AppStage', 'AppStage', 'RTST1', 0, 'Ð³ßí³å³Ñ', 'Accountant', '');
INSERT INTO TREES (fTREEID, fCODE, fNAME, fENAME) VALUES ('ApprDocs', 'RecTaxAc', 'êï³óí³Í Ñ³ßÇí-³åñ³Ýù³·Çñ', 'Received tax invoice'),
    ('ApprDocs', 'SOOrder', '¶ÝÙ³Ý å³ïí»ñ', 'Purchase order');
INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES ('QntUnit', 'QntUnit', '001', 0, 'ïáõ÷', 'box', ''),
    ('QntUnit', 'QntUnit', '005', 0, '÷³Ã»Ã (5 ïáõ÷)', 'pack of 5 boxes', '');
INSERT INTO MTUNITS (fISN, fMTISN, fQNTUNITCODE, fCOEFFICIENT, fPRICE, fPRICEAMD, fISBASE) VALUES (9201, 9101, '001', 1, 2500, 2500, 1),
    (9202, 9101, '005', 5, 12500, 12500, 0);
INSERT INTO PARTNERS (fCODE, fNAME, fENAME) VALUES ('P0007', 'ÂÕÃÇ ³ßË³ñÑ êäÀ', 'Paper World LLC');
INSERT INTO RECTAXACCDETAILS (fISN, fROWNUM, fITEMTYPE, fSTORAGE, fCODE, fUNITCODE, fNAME, fMEASURE, fQUANTITY, fPRICE, fSUM, fEXCISEPER, fEXCISESUM, fVATPER, fVATSUM, fTOTALSUM, fUNITCOEF) VALUES
    (7004, 1, '1', '01', 'MT001', '001', 'Paper A4', 'box', 10, 2500, 25000, 0, 0, 20, 5000, 30000, 1);
INSERT INTO DOCSG (fISN, fGRID, fROW, fCOL, fVALUE) VALUES
    (7005, 'ORDERROWS', 1, 'MTCODE', 'MT001'),
    (7005, 'ORDERROWS', 1, 'SUM', '25000'),
    (7005, 'ORDERROWS', 1, 'COUNT', '2'),
    (7005, 'ORDERROWS', 1, 'SOUNITCODE', '005'),
    (7005, 'ORDERROWS', 1, 'PRICE', '12500'),
    (7005, 'ORDERROWS', 1, 'DESCR', 'A4 80 g'),
    (7005, 'ORDERROWS', 1, 'INGRPROW', '0'),
    (7005, 'ORDERROWS', 1, 'DUEDATE', '20240610'),
    (7005, 'ORDGROWS', 1, 'MTCODE', 'MT001'),
    (7005, 'ORDGROWS', 1, 'MTNAME', 'Paper A4'),
    (7005, 'ORDGROWS', 1, 'PRICE', '12500'),
    (7005, 'ORDGROWS', 1, 'SOUNITCODE', '005'),
    (7005, 'ORDGROWS', 1, 'SOMEASURE', 'pack'),
    (7005, 'ORDGROWS', 1, 'COUNT', '2'),
    (7005, 'ORDGROWS', 1, 'SUM', '25000'),
    (7005, 'ORDGROWS', 1, 'SUMNDS', '5000'),
    (7005, 'ORDGROWS', 1, 'DUEDATE', '20240610'),
    (7005, 'ORDGROWS', 1, 'RPERSON', '00012'),
    (7105, 'APPRSTAGES', 1, 'NUMBER', '1'),
    (7105, 'APPRSTAGES', 1, 'CODE', 'SOST1'),
    (7105, 'DOCTYPES', 1, 'CODE', 'SOOrder'),
    (7206, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7206, 'APPROVERS', 1, 'CODE', '5'),
    (7104, 'APPRSTAGES', 1, 'NUMBER', '1'),
    (7104, 'APPRSTAGES', 1, 'CODE', 'RTST1'),
    (7104, 'DOCTYPES', 1, 'CODE', 'RecTaxAc'),
    (7205, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7205, 'APPROVERS', 1, 'CODE', '5');
INSERT INTO APPRSTAGEUSERS (fSTAGECODE, fSUBSTAGEISN, fSUID, fRAPPRCOUNT) VALUES ('RTST1', 7205, '5', 1), ('SOST1', 7206, '5', 1);
INSERT INTO APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT, fDATESENT) VALUES
    (7004, 'RTSCH', 'RTST1', 8, 'A1234567', '2024-05-25 00:00:00.000', 30000, 'Paper invoice', '2024-05-25 10:35:00.000'),
    (7005, 'SOSCH', 'SOST1', 8, 'PO-0001', '2024-05-26 00:00:00.000', 30000, 'Paper order', '2024-05-26 09:05:00.000'),
    (7009, 'SOSCH', 'SOST1', 8, 'PO-0002', '2024-05-30 00:00:00.000', 0, 'Toner order', '2024-05-30 09:05:00.000');
INSERT INTO APPRSTAGESTATUS (fISN, fSUID, fRESPONSE, fAPPROVERID) VALUES (7004, '5', '0', NULL), (7005, '5', '0', NULL), (7009, '5', '0', NULL);
INSERT INTO APPRPARAMS (fPARID, fDOCTYPE, fSUID, fVALUE) VALUES ('HASAPPROVALPHASE', 'RecTaxAc', -1, 1), ('HASCHECKPHASE', 'RecTaxAc', -1, 0),
    ('HASAPPROVALPHASE', 'SOOrder', -1, 1), ('HASCHECKPHASE', 'SOOrder', -1, 0);

-- purchase request 7006 and invoice 7007 that wait for user 5 as well
INSERT INTO DOCS (fISN, fNAME, fSTATE, fNEXTTRANS, fBODY, fCREATIONDATE, fCREATORSUID) VALUES
    (7006, 'PurchReq', 1, 1, 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'DATE:20240527' || char(13, 10) || 'DOCNUM:PR-0002' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'BUDGET:B24' || char(13, 10) || 'BITEM:OFF' || char(13, 10) || 'EXPCENTER:D01' || char(13, 10) || 'REQPERS:00051' || char(13, 10) || 'DUEDATE:' || char(13, 10) || 'PRIORITY:1' || char(13, 10) || 'COMMENT:Chairs' || char(13, 10) || 'ISCMPLMT:0' || char(13, 10) || 'ISCMPLS:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'MTSUMALL:0' || char(13, 10) || 'SRVSUMALL:0' || char(13, 10) || '', '2024-05-27 11:00:00.000', 8),
    (7007, 'RecTaxAc', 1, 1, 'SUBMISSIONDATE:20240528' || char(13, 10) || 'SUPPDATE:20240527' || char(13, 10) || 'TAXSERIA:A' || char(13, 10) || 'TAXNUMBER:7654321' || char(13, 10) || 'ADDITIONAL:' || char(13, 10) || 'SIGNINGDATE:20240528' || char(13, 10) || 'SIGNINGTIME:11:00' || char(13, 10) || 'SNAME:Paper World LLC' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'CHECKEDSTATUS:1' || char(13, 10) || '', '2024-05-28 11:30:00.000', 8);
INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES
    ('PurchReq', 'PurchReq', 'PR-0002', 7006, 'Chairs', '', '20240527                     1100                           '),
    ('RecTaxAc', 'RecTaxAc', 'A7654321', 7007, 'Paper World LLC', '', '20240528                                                                                                                                                                                                                                 1      ');
INSERT INTO APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT, fDATESENT) VALUES
    (7006, 'PRSCH', 'PRST1', 8, 'PR-0002', '2024-05-27 00:00:00.000', 0, 'Chairs', '2024-05-27 11:05:00.000'),
    (7007, 'RTSCH', 'RTST1', 8, 'A7654321', '2024-05-28 00:00:00.000', 12000, 'Second invoice', '2024-05-28 11:35:00.000');
INSERT INTO APPRSTAGESTATUS (fISN, fSUID, fRESPONSE, fAPPROVERID) VALUES (7006, '5', '0', NULL), (7007, '5', '0', NULL);

-- purchase request 7008 at its last stage for user 5, with a material and a service
INSERT INTO DOCS (fISN, fNAME, fSTATE, fNEXTTRANS, fBODY, fCREATIONDATE, fCREATORSUID) VALUES (7008, 'PurchReq', 1, 1, 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'DATE:20240529' || char(13, 10) || 'DOCNUM:PR-0003' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'BUDGET:B24' || char(13, 10) || 'BITEM:OFF' || char(13, 10) || 'EXPCENTER:D01' || char(13, 10) || 'REQPERS:00051' || char(13, 10) || 'DUEDATE:20240715' || char(13, 10) || 'PRIORITY:1' || char(13, 10) || 'COMMENT:Toner stock' || char(13, 10) || 'ISCMPLMT:0' || char(13, 10) || 'ISCMPLS:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'MTSUMALL:90000' || char(13, 10) || 'SRVSUMALL:5000' || char(13, 10) || '', '2024-05-29 11:00:00.000', 8);
INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES
    ('PurchReq', 'PurchReq', 'PR-0003', 7008, 'Toner stock', '', '20240529                     1000                           '),
    ('SOBase', 'PurchReq', 'PR-0003', 7008, 'Toner stock', '', '                                            0000            ');
INSERT INTO DOCSG (fISN, fGRID, fROW, fCOL, fVALUE) VALUES
    (7008, 'MTLIST', 1, 'CODE', 'MT002'),
    (7008, 'MTLIST', 1, 'NAME', 'Toner'),
    (7008, 'MTLIST', 1, 'MEASURE', 'pcs'),
    (7008, 'MTLIST', 1, 'QUANTITY', '5'),
    (7008, 'MTLIST', 1, 'PRICE', '18000'),
    (7008, 'MTLIST', 1, 'SUM', '90000'),
    (7008, 'MTLIST', 1, 'DESCR', 'Black'),
    (7008, 'MTLIST', 1, 'DUEDATE', '20240715'),
    (7008, 'SRVLIST', 1, 'CODE', 'SRV01'),
    (7008, 'SRVLIST', 1, 'NAME', 'Delivery'),
    (7008, 'SRVLIST', 1, 'MEASURE', 'srv'),
    (7008, 'SRVLIST', 1, 'QUANTITY', '1'),
    (7008, 'SRVLIST', 1, 'PRICE', '5000'),
    (7008, 'SRVLIST', 1, 'SUM', '5000'),
    (7008, 'SRVLIST', 1, 'DUEDATE', '20240715');
INSERT INTO APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT, fDATESENT) VALUES
    (7008, 'PRSCH', 'PRST1', 8, 'PR-0003', '2024-05-29 00:00:00.000', 95000, 'Toner stock', '2024-05-29 11:05:00.000');
INSERT INTO APPRSTAGESTATUS (fISN, fSUID, fRESPONSE, fAPPROVERID) VALUES (7008, '5', '0', NULL);

-- contract 7010 at a stage that needs the approval of both user 5 and user 6
INSERT INTO DOCS (fISN, fNAME, fSTATE, fNEXTTRANS, fBODY, fCREATIONDATE, fCREATORSUID) VALUES
    (7010, 'CnCont', 1, 1, 'CODE:C-0002' || char(13, 10) || 'STATE:1' || char(13, 10) || 'NAME:Security services' || char(13, 10) || 'INTCODE:SC-24' || char(13, 10) || 'ENAME:Security services' || char(13, 10) || 'PARTNER:P0007' || char(13, 10) || 'VATTYPE:1' || char(13, 10) || 'STARTDATE:20240701' || char(13, 10) || 'ENDDATE:20250630' || char(13, 10) || 'TYPECNTR:B' || char(13, 10) || 'GROUP:01' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'PROJECT:' || char(13, 10) || 'OTHERGROUP:' || char(13, 10) || 'AGREESUM:2400000' || char(13, 10) || 'DEBTLIMIT:600000' || char(13, 10) || 'PERIODLIM:30' || char(13, 10) || 'RESP:00012' || char(13, 10) || 'SIGNEDDEP:01' || char(13, 10) || 'LOCATION:Yerevan' || char(13, 10) || 'REMINDER:5' || char(13, 10) || 'CLOSED:0' || char(13, 10) || 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'VALDATE:' || char(13, 10) || 'DATECLOSED:' || char(13, 10) || 'PSETTLACC:1930012345670100' || char(13, 10) || 'OURSETTLACC:1570098765430100' || char(13, 10) || 'EXPACCRL:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || '', '2024-06-03 13:00:00.000', 8),
    (7106, 'AppSch', 1, 1, 'NTFAPPR:0' || char(13, 10) || 'NTFSA:0' || char(13, 10) || 'NTFCA:0' || char(13, 10) || 'NTFADDA:' || char(13, 10) || 'NTFSR:0' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1);
INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES ('CnCont', 'CnCont', 'C-0002', 7010, 'Security services', '', ''),
    ('AppSch', 'AppSch', 'CN2SCH', 7106, 'Êáßáñ å³ÛÙ³Ý³·ñ»ñ', 'Large contracts', ''),
    ('AppStage', 'AppStage', 'CN2ST1', 0, 'îÝûñÇÝáõÃÛáõÝ', 'Management', '');
INSERT INTO DOCSG (fISN, fGRID, fROW, fCOL, fVALUE) VALUES (7106, 'APPRSTAGES', 1, 'NUMBER', '1'), (7106, 'APPRSTAGES', 1, 'CODE', 'CN2ST1'),
    (7106, 'DOCTYPES', 1, 'CODE', 'CnCont');
INSERT INTO APPRSTAGEUSERS (fSTAGECODE, fSUBSTAGEISN, fSUID, fRAPPRCOUNT) VALUES ('CN2ST1', 7207, '5', 2), ('CN2ST1', 7207, '6', 2);
INSERT INTO APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT, fDATESENT) VALUES
    (7010, 'CN2SCH', 'CN2ST1', 8, 'C-0002', '2024-07-01 00:00:00.000', 2400000, 'Security services', '2024-06-03 13:05:00.000');
INSERT INTO APPRSTAGESTATUS (fISN, fSUID, fRESPONSE, fAPPROVERID) VALUES (7010, '5', '0', NULL), (7010, '6', '0', NULL);

-- contract 7011, waiting for user 5, who rejects it in the approval history test
INSERT INTO DOCS (fISN, fNAME, fSTATE, fNEXTTRANS, fBODY, fCREATIONDATE, fCREATORSUID) VALUES (7011, 'CnCont', 1, 1, 'CODE:C-0003' || char(13, 10) || 'STATE:1' || char(13, 10) || 'NAME:Catering services' || char(13, 10) || 'INTCODE:CT-24' || char(13, 10) || 'ENAME:Catering services' || char(13, 10) || 'PARTNER:P0007' || char(13, 10) || 'VATTYPE:1' || char(13, 10) || 'STARTDATE:20240701' || char(13, 10) || 'ENDDATE:20250630' || char(13, 10) || 'TYPECNTR:B' || char(13, 10) || 'GROUP:01' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'PROJECT:' || char(13, 10) || 'OTHERGROUP:' || char(13, 10) || 'AGREESUM:500000' || char(13, 10) || 'DEBTLIMIT:100000' || char(13, 10) || 'PERIODLIM:30' || char(13, 10) || 'RESP:00012' || char(13, 10) || 'SIGNEDDEP:01' || char(13, 10) || 'LOCATION:Yerevan' || char(13, 10) || 'REMINDER:5' || char(13, 10) || 'CLOSED:0' || char(13, 10) || 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'VALDATE:' || char(13, 10) || 'DATECLOSED:' || char(13, 10) || 'PSETTLACC:1930012345670110' || char(13, 10) || 'OURSETTLACC:1570098765430100' || char(13, 10) || 'EXPACCRL:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || '', '2024-06-04 13:00:00.000', 8);
INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES ('CnCont', 'CnCont', 'C-0003', 7011, 'Catering services', '', '');
INSERT INTO APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT, fDATESENT) VALUES
    (7011, 'CNSCH', 'CNST1', 8, 'C-0003', '2024-07-01 00:00:00.000', 500000, 'Catering services', '2024-06-04 13:05:00.000');
INSERT INTO APPRSTAGESTATUS (fISN, fSUID, fRESPONSE, fAPPROVERID) VALUES (7011, '5', '0', NULL);
INSERT INTO APPRLOG (fISN, fSUID, fACTION, fCOMMENT, fCOMPNAME, fDATE) VALUES (7011, 8, '01', 'Catering services', 'PC-GOR', '2024-06-04 13:05:00.000');
