-- 报表、统计、泥坯结算（与 grouting.sql 一起载入）
INSERT INTO tp_mst_kiln (kilnid, kilncode) VALUES (1, 'K01');

-- 2026-12-01：U10 修坯 K1、K2（另有一笔特殊修复不计），装窑 KB1，出窑检验 K1 正品、K2 重烧（缺陷记在修坯）
INSERT INTO tp_pm_productiondata (productiondataid, barcode, procedureid, procedurename, modeltype, goodsid, goodscode, userid, usercode, createuserid, kilnid, kilncarbatchno, goodsleveltypeid, specialrepairflag, isrefire, accountid, valueflag, createtime) VALUES
    (901, 'K1', 2, '修坯', 0, 1, 'G001', 10, 'U10', 10, NULL, NULL, NULL, 0, 0, 1, 1, '2026-12-01 08:00:00'),
    (902, 'K2', 2, '修坯', 0, 1, 'G001', 10, 'U10', 10, NULL, NULL, NULL, 0, 0, 1, 1, '2026-12-01 08:10:00'),
    (903, 'K1', 3, '装窑', 0, 1, 'G001', 11, 'U11', 11, 1, 'KB1', NULL, 0, 0, 1, 1, '2026-12-01 10:00:00'),
    (904, 'K2', 3, '装窑', 0, 1, 'G001', 11, 'U11', 11, 1, 'KB1', NULL, 0, 0, 1, 1, '2026-12-01 10:00:00'),
    (905, 'K1', 4, '出窑检验', -1, 1, 'G001', 11, 'U11', 11, NULL, 'KB1', 4, 0, 0, 1, 1, '2026-12-01 12:00:00'),
    (906, 'K2', 4, '出窑检验', -1, 1, 'G001', 11, 'U11', 11, NULL, 'KB1', 6, 0, 0, 1, 1, '2026-12-01 12:00:00'),
    (907, 'K1', 5, '重烧', 5, 1, 'G001', 10, 'U10', 10, NULL, NULL, NULL, 1, 0, 1, 1, '2026-12-01 13:00:00');
INSERT INTO tp_pm_defect (productiondefectid, productiondataid, barcode, defectid, defectprocedureid, accountid, valueflag, createtime) VALUES
    (950, 906, 'K2', 50, 2, 1, 1, '2026-12-01 12:00:00');

-- 半成品检验：U10 返工 3 件（合格 1、不合格 1、未复检 1），半检不良 1 件，撤销 1 件
INSERT INTO tp_pm_semicheck (semicheckid, semichecktype, resemichecktype, procedureid, reworkprocedureid, reworkusercode, goodsid, goodscode, semichecktime, backoutflag, accountid, valueflag) VALUES
    (1, 1, 0, 4, 2, 'U10', 1, 'G001', '2026-12-01 09:00:00', 0, 1, 1),
    (2, 1, 1, 4, 2, 'U10', 1, 'G001', '2026-12-01 09:00:00', 0, 1, 1),
    (3, 1, 2, 4, 2, 'U10', 1, 'G001', '2026-12-01 09:00:00', 0, 1, 1),
    (4, 2, 0, 4, NULL, NULL, 1, 'G001', '2026-12-01 09:00:00', 0, 1, 1),
    (5, 1, 0, 4, 2, 'U10', 1, 'G001', '2026-12-01 09:00:00', 1, 1, 1);
INSERT INTO tp_pm_semicheckdefect (semicheckid, defectprocedureid, defectusercode) VALUES (4, 2, 'U10');

-- 报废：K3 由 U10 负责（修坯），K1 由 U11 负责但 U10 做过；B1002 已审核报废
INSERT INTO tp_pm_scrapproduct (scrapproductid, barcode, productiondataid, procedureid, goodscode, goodsleveltypeid, scraptype, isrefire, auditstatus, auditdate, accountid, valueflag) VALUES
    (801, 'K3', NULL, 4, 'G001', 8, 0, 0, 1, '2026-12-01 15:00:00', 1, 1),
    (802, 'K1', 905, 4, 'G001', 8, 0, 0, 1, '2026-12-01 15:00:00', 1, 1),
    (803, 'B1002', NULL, 4, 'G002', 8, 0, 0, 1, '2026-12-01 15:00:00', 1, 1);
INSERT INTO tp_pm_scrapresponsible (scrapproductid, usercode) VALUES (801, 'U10'), (802, 'U11');
INSERT INTO tp_pm_responprocedure (scrapproductid, procedureid) VALUES (801, 2);

-- 今天的包装（工序 7，U11 采集）
INSERT INTO tp_pm_productiondata (productiondataid, barcode, procedureid, procedurename, modeltype, goodsid, goodscode, usercode, createuserid, kilncarcode, accountdate, accountid, valueflag) VALUES
    (911, 'B2001', 7, '包装', 0, 1, 'G001', 'U10', 11, 'C01', trunc(sysdate()), 1, 1),
    (912, 'B2002', 7, '包装', 0, 1, 'G001', 'U10', 11, 'C01', trunc(sysdate()), 1, 1),
    (913, 'B2003', 7, '包装', 0, 2, 'G002', 'U10', 11, 'C01', trunc(sysdate()), 1, 1),
    (914, 'B2004', 7, '包装', 0, 1, 'G001', 'U12', 11, 'C02', trunc(sysdate()), 1, 1),
    (915, 'B2005', 7, '包装', 0, 1, 'G001', 'U10', 11, 'C02', trunc(sysdate()) - 1, 1, 1),
    (916, 'B2006', 7, '包装', 0, 1, 'G001', 'U10', 11, 'C02', trunc(sysdate()), 1, 0);

-- B1001 的跟踪：成型、修坯，已成品；B1003 泥损并重烧
INSERT INTO tp_pm_productiondata (productiondataid, barcode, procedureid, procedurename, modeltype, goodsid, goodscode, usercode, createuserid, isrefire, accountid, valueflag, createtime) VALUES
    (921, 'B1001', 1, '成型', 1, 1, 'G001', 'U10', 10, 0, 1, 1, '2026-11-30 08:00:00'),
    (922, 'B1001', 2, '修坯', 0, 1, 'G001', 'U12', 11, 0, 1, 1, '2026-11-30 09:00:00'),
    (931, 'B1003', 5, '重烧', 5, 1, 'G001', 'U11', 11, 1, 1, 1, '2026-12-02 09:00:00');
INSERT INTO tp_pm_finishedproduct (barcode, goodsleveltypeid, valueflag) VALUES ('B1001', 4, 1);
UPDATE tp_pm_groutingdailydetail SET barcode = 'B1002' WHERE groutingdailydetailid = 1002;
UPDATE tp_pm_groutingdailydetail SET barcode = 'B1003', scrapflag = 1 WHERE groutingdailydetailid = 1003;
