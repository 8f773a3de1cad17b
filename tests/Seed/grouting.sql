-- 成型线、模具、注浆记录
INSERT INTO tp_mst_gmouldtype (gmouldtypeid, canmanytimes) VALUES (1, 1), (2, 0);

INSERT INTO tp_sys_gmouldstatus (gmouldstatusid, gmouldstatusname) VALUES (0, '报废'), (1, '正常'), (2, '停用');

-- GL01：成型工 U10、U12，班长 U11；GL02 不允许多次注浆
INSERT INTO tp_pc_groutingline (groutinglineid, groutinglinecode, groutinglinename, userid, monitorid, mouldquantity, gmouldtypeid, gmouldstatus, lastgroutingdate, lastgroutingbatchno, accountid, valueflag) VALUES
    (1, 'GL01', '一号线', 10, 11, 3, 1, 1, '2026-11-30', 5, 1, 1),
    (2, 'GL02', '二号线', 12, 11, 1, 2, 1, NULL, 0, 1, 1);

INSERT INTO tp_pc_groutinguser (groutinglineid, userid) VALUES (1, 10), (1, 12), (2, 12);

INSERT INTO tp_pc_groutinglinedetail (groutinglinedetailid, groutinglineid, groutingmouldcode, mouldid, mouldcode, mouldoutputno, gmouldstatus, goodsid, standardgroutingcount, groutingcount, accountid, valueflag) VALUES
    (101, 1, 'GL01-01', 1, 'M01', 1, 1, 1, 100, 10, 1, 1),
    (102, 1, 'GL01-02', 2, 'M02', NULL, 1, 2, 100, 20, 1, 1),
    (103, 1, 'GL01-03', 3, 'M03', 1, 2, 1, 100, 30, 1, 1),
    (201, 2, 'GL02-01', 4, 'M04', 1, 1, 1, 100, 0, 1, 1);

INSERT INTO tp_mst_datadictionary (dictionaryid, dictionarytype, dictionaryvalue, displayno, accountid, valueflag) VALUES
    (201, 'TPC004', '模具损坏', 2, 1, 1),
    (202, 'TPC004', '停电', 1, 1, 1),
    (203, 'TPC004', '作废原因', 3, 1, 0),
    (301, 'TPC001', '石膏模', 1, 1, 1);

INSERT INTO tp_mst_systemsetting (accountid, settingcode, settingvalue) VALUES
    (1, 'S_PM_021', '0'), (1, 'S_PM_022', '0'), (1, 'S_PM_023', '0');

-- 2026-11-30 的第 3、4 批
INSERT INTO tp_pm_groutingdaily (groutingdailyid, groutinglineid, groutinglinecode, groutinglinename, groutingdate, groutingbatchno, userid, usercode, monitorid, monitorcode, mouldquantity, gmouldtypeid, canmanytimes, gmouldstatus, accountid) VALUES
    (1, 1, 'GL01', '一号线', '2026-11-30', 3, 10, 'U10', 11, 'U11', 3, 1, 1, 1, 1),
    (2, 1, 'GL01', '一号线', '2026-11-30', 4, 10, 'U10', 11, 'U11', 3, 1, 1, 1, 1);

INSERT INTO tp_pm_groutingdailydetail (groutingdailydetailid, groutingdailyid, groutinglineid, groutinglinecode, groutinglinename, groutinglinedetailid, groutingdate, groutingbatchno, groutingmouldcode, mouldcode, goodsid, goodscode, goodsname, logoid, groutingcount, groutingflag, nogroutingrreason, userid, usercode, barcode, scrapflag, beginningflag, accountid) VALUES
    (1001, 1, 1, 'GL01', '一号线', 101, '2026-11-30', 3, 'GL01-01', 'M01', 1, 'G001', '连体坐便器A', 1, 10, 1, NULL, 10, 'U10', 'B1001', 0, 0, 1),
    (1002, 1, 1, 'GL01', '一号线', 102, '2026-11-30', 3, 'GL01-02', 'M02', 2, 'G002', '洗面器B', 1, 20, 1, NULL, 10, 'U10', NULL, 0, 0, 1),
    (1003, 2, 1, 'GL01', '一号线', 101, '2026-11-30', 4, 'GL01-01', 'M01', 1, 'G001', '连体坐便器A', 1, 11, 1, NULL, 10, 'U10', NULL, 0, 0, 1),
    (1004, 2, 1, 'GL01', '一号线', 102, '2026-11-30', 4, 'GL01-02', 'M02', 2, 'G002', '洗面器B', 1, 21, 0, 201, 10, 'U10', NULL, 0, 0, 1);

INSERT INTO tp_pm_usedbarcode (barcode, accountid, createtime, createuserid, groutingdailydetailid, barcodestatus, clearflag) VALUES
    ('B1001', 1, '2026-11-30', 10, 1001, 1, 0);

SELECT setval('seq_pm_groutingdaily_id', 100);
