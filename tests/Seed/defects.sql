-- 缺陷、检验记录、在产、报废（与 grouting.sql 一起载入）
INSERT INTO tp_sys_goodsleveltype (goodsleveltypeid, goodsleveltypename) VALUES (4, '正品'), (5, '次品'), (6, '重烧'), (8, '废品'), (9, '回收');

INSERT INTO tp_mst_defectfine (defectfineid, defectfinecode) VALUES (1, 'F1');

INSERT INTO tp_mst_userpurview (userid, purviewtype, purviewid) VALUES (10, 10, -1), (11, 10, 2);

-- 条码 B1005 的注浆记录没有商标，B1006 被挂起
INSERT INTO tp_pm_groutingdailydetail (groutingdailydetailid, groutingdailyid, groutinglineid, groutinglinecode, groutingdate, groutingbatchno, groutingmouldcode, goodsid, goodscode, logoid, groutingflag, userid, usercode, barcode, outlabelcode, accountid) VALUES
    (1005, 2, 1, 'GL01', '2026-11-30', 4, 'GL01-03', 1, 'G001', NULL, 1, 10, 'U10', 'B1005', NULL, 1),
    (1006, 2, 1, 'GL01', '2026-11-30', 4, 'GL01-03', 1, 'G001', 1, 1, 10, 'U10', 'B1006', 'OUT1006', 1);
INSERT INTO tp_pm_productsuspend (groutingdailydetailid) VALUES (1006);

INSERT INTO tp_pm_finishedproduct (barcode, goodsleveltypeid, valueflag) VALUES ('B1001', 5, 1), ('B1005', 4, 1), ('B1006', 1, 1);

-- 条码 B1001 的过站：成型、修坯两次、装窑；班次 1、2
INSERT INTO tp_pm_productiondatain (productiondataid, barcode, procedureid, procedurecode, procedurename, nodetype, modeltype, classessettingid, userid, usercode, username, accountid, valueflag) VALUES
    (1, 'B1001', 1, 'P01', '成型', 1, 1, 1, 10, 'U10', '张三', 1, 1),
    (2, 'B1001', 2, 'P02', '修坯', 2, 0, 1, 11, 'U11', '李四', 1, 1),
    (3, 'B1001', 2, 'P02', '修坯', 2, 0, 2, 10, 'U10', '张三', 1, 1),
    (4, 'B1001', 3, 'P03', '装窑', 2, 0, 2, 10, 'U10', '张三', 1, 1),
    (5, 'B1001', 1, 'P01', '成型', 1, 1, 1, 10, 'U10', '张三', 1, 0);

-- 缺陷 50（开裂）由成型工、修坯工负责
INSERT INTO tp_pc_defectprocedurejobs (defectid, procedureid, jobsid) VALUES (50, 1, 1), (50, 2, 2), (51, 3, 3);

INSERT INTO tp_pc_classessetting (classessettingid, accountdate, userid, usercode, accountid) VALUES (1, '2026-11-30', 10, 'U10', 1), (2, '2026-12-01', 10, 'U10', 1);
INSERT INTO tp_pc_classesdetail (classessettingid, accountdate, userid, usercode, ujobsid, staffid, sjobsid, staffstatus, accountid, valueflag) VALUES
    (1, '2026-11-30', 10, 'U10', 2, 101, 2, 1, 1, 1),
    (1, '2026-11-30', 10, 'U10', 1, 100, 1, 2, 1, 1),
    (1, '2026-11-30', 11, 'U11', 2, 103, 1, 2, 1, 0);

-- 出窑检验：B1001 次品（有缺陷）、重烧（无缺陷）
INSERT INTO tp_pm_productiondata (productiondataid, barcode, productionlineid, procedureid, procedurecode, procedurename, modeltype, goodsid, goodscode, goodsname, userid, usercode, username, goodsleveltypeid, isrefire, specialrepairflag, accountid, valueflag, createtime, createuserid, checktime) VALUES
    (500, 'B1001', 1, 4, 'P04', '出窑检验', -1, 1, 'G001', '连体坐便器A', 11, 'U11', '李四', 5, 0, 0, 1, 1, '2026-12-01 09:00:00', 11, '2026-12-01 09:00:00'),
    (501, 'B1001', 1, 4, 'P04', '出窑检验', -1, 1, 'G001', '连体坐便器A', 11, 'U11', '李四', 6, 1, 0, 1, 1, '2026-12-02 09:00:00', 11, NULL);

INSERT INTO tp_pm_defect (productiondefectid, productiondataid, barcode, productionlineid, procedureid, goodsid, defectid, defectcode, defectname, defectprocedureid, defectprocedurecode, defectprocedurename, defectuserid, defectusercode, defectusername, defectjobs, defectfine, defectdeductionnum, accountid, valueflag) VALUES
    (600, 500, 'B1001', 1, 4, 1, 50, 'D50', '开裂', 2, 'P02', '修坯', 10, 'U10', '张三', 2, 1, 1.5, 1, 1);
INSERT INTO tp_pm_defectresponsible (productiondefectid, staffid, userid, usercode, ujobsid, sjobsid, staffstatus, accountid) VALUES
    (600, 101, 10, 'U10', 2, 2, 1, 1);

-- 在产：B1001 在修坯，B1003 在成型，B1006 挂起，B1007 已报废审核，B1008 报废待审
INSERT INTO tp_pm_inproduction (barcode, procedureid, modeltype, inscrapflag) VALUES
    ('B1001', 2, 0, 0), ('B1003', 1, 1, 0), ('B1006', 2, 0, 0), ('B1007', 2, 0, 1), ('B1008', 2, 0, 1);

INSERT INTO tp_pm_scrapproduct (scrapproductid, barcode, goodscode, goodsleveltypeid, scraptype, auditstatus, accountid, valueflag, createtime) VALUES
    (701, 'B1007', 'G001', 8, 0, 1, 1, 1, '2026-12-01 08:00:00'),
    (702, 'B1008', 'G001', 8, 0, 0, 1, 1, '2026-12-02 08:00:00'),
    (703, 'B1009', 'G002', 8, 0, 1, 1, 1, '2026-12-03 08:00:00'),
    (704, 'B1010', 'G002', 8, 0, 1, 1, 0, '2026-12-04 08:00:00'),
    (705, 'B1011', 'G002', 8, 0, 1, 2, 1, '2026-12-05 08:00:00');
INSERT INTO tp_pm_scrapresponsible (scrapproductid, usercode) VALUES (701, 'U10'), (702, 'U10'), (703, 'U11'), (704, 'U10'), (705, 'U10');

SELECT setval('seq_pm_productiondata_id', 1000), setval('seq_pm_defect_defectid', 1000);
