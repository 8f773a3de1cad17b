-- 盘点/检验单、过站、模具、产品图片（与 grouting.sql、defects.sql 一起载入）
INSERT INTO tp_pm_inchecked (incheckedid, incheckedno, incheckedname, remarks, accountid, valueflag, createtime, createuserid) VALUES
    (1, 'IC001', '入仓一', '备注A', 1, 1, '2026-12-01 08:00:00', 11),
    (2, 'IC002', '入仓二', NULL, 1, 1, '2026-12-05 08:00:00', 11),
    (3, 'IC003', '入仓三', NULL, 1, 0, '2026-12-01 08:00:00', 11),
    (4, 'IC004', '入仓四', NULL, 1, 1, '2026-11-01 08:00:00', 11),
    (5, 'IC005', '入仓五', NULL, 1, 1, '2026-12-06 08:00:00', 11);
INSERT INTO tp_pm_incheckeduser (incheckedid, userid) VALUES (1, 10), (2, 11), (3, 10), (4, 10), (5, 10);

INSERT INTO tp_pm_groutingchecked (gbcheckedid, gbcheckedno, gbcheckname, remarks, accountid, valueflag, createtime, createuserid) VALUES
    (1, 'GB001', '干部检验一', '备注A', 1, 1, '2026-12-01 08:00:00', 11),
    (2, 'GB002', '干部检验二', NULL, 1, 1, '2026-12-05 08:00:00', 11),
    (3, 'GB003', '干部检验三', NULL, 1, 0, '2026-12-01 08:00:00', 11),
    (4, 'GB004', '干部检验四', NULL, 1, 1, '2026-11-01 08:00:00', 11),
    (5, 'GB005', '干部检验五', NULL, 1, 1, '2026-12-06 08:00:00', 11);
INSERT INTO tp_pm_gbcheckeduser (gbcheckedid, userid) VALUES (1, 10), (2, 11), (3, 10), (4, 10), (5, 10);

INSERT INTO tp_pc_mouldchecked (checkedid, checkedno, checkname, remarks, accountid, valueflag, createtime, createuserid) VALUES
    (1, 'MC001', '模具盘点一', '备注A', 1, 1, '2026-12-01 08:00:00', 11),
    (2, 'MC002', '模具盘点二', NULL, 1, 1, '2026-12-05 08:00:00', 11),
    (3, 'MC003', '模具盘点三', NULL, 1, 0, '2026-12-01 08:00:00', 11),
    (4, 'MC004', '模具盘点四', NULL, 1, 1, '2026-11-01 08:00:00', 11),
    (5, 'MC005', '模具盘点五', NULL, 1, 1, '2026-12-06 08:00:00', 11);
INSERT INTO tp_pc_mouldcheckeduser (checkedid, userid) VALUES (1, 10), (2, 11), (3, 10), (4, 10), (5, 10);

-- B1001 的重出品过站（MODELTYPE 5）与出窑检验过站
INSERT INTO tp_pm_productiondatain (productiondataid, barcode, procedureid, procedurecode, procedurename, modeltype, userid, usercode, goodsid, goodscode, goodsleveltypeid, logoid, accountid, valueflag) VALUES
    (6, 'B1001', 5, 'P05', '重烧', 5, 10, 'U10', 1, 'G001', NULL, NULL, 1, 1),
    (500, 'B1001', 4, 'P04', '出窑检验', -1, 11, 'U11', 1, 'G001', 5, 1, 1, 1);
INSERT INTO tp_pm_defectimage (productiondefectid, thumbnailpath, imagepath) VALUES (600, 'DefectImage/t600.jpg', 'DefectImage/600.jpg');
INSERT INTO tp_pm_defectmissedresponsible (productiondefectid, staffid, staffstatus, ujobsid, sjobsid) VALUES (600, 103, 2, 1, 1);

INSERT INTO tp_mst_systemsetting (accountid, settingcode, settingvalue) VALUES (1, 'S_PM_015', '1'), (1, 'S_PC_001', '25'), (2, 'S_PC_001', '1');

INSERT INTO tp_sys_mouldstatus (mouldstatusid, mouldstatusname) VALUES (1, '在用');
INSERT INTO tp_mst_mouldmaterialsuppliers (supplierid, suppliername) VALUES (1, '石膏厂');
INSERT INTO tp_pc_mould (mouldid, mouldbarcode, mouldcode, mouldtype, materialsupplier, mouldstatus, productiondate, goodsid, goodscode, userid, usercode, weight, cost, standardgroutingnum) VALUES
    (1, 'MB01', 'M01', 301, 1, 1, '2026-10-01', 1, 'G001', 10, 'U10', 12.5, 300, 100);
INSERT INTO tp_pc_gmouldrecord (gmouldrecordid, remarks) VALUES (1, '换模');
UPDATE tp_pc_groutinglinedetail SET lastgmouldrecordid = 1 WHERE groutinglinedetailid = 101;

INSERT INTO tp_mst_goodsimage (goodsid, imagepath) VALUES (1, 'GoodsImage/G001.jpg'), (2, 'GoodsImage/G002.jpg');
INSERT INTO tp_mst_goodslogosap (goodsid, logoid, waterlabelcode) VALUES (1, 1, 'SAP1');
