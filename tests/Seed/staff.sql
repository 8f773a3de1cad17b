-- 班次 5（U10，2026-11-30）
INSERT INTO tp_pc_classessetting (classessettingid, accountdate, userid, usercode, remarks, accountid) VALUES (5, '2026-11-30', 10, 'U10', '昨日', 1);
INSERT INTO tp_pc_classesdetail (classessettingid, accountdate, userid, usercode, ujobsid, staffid, sjobsid, staffstatus, accountid, valueflag) VALUES
    (5, '2026-11-30', 10, 'U10', 2, 101, 2, 1, 1, 1),
    (5, '2026-11-30', 10, 'U10', 2, 100, 1, 2, 1, 0),
    (5, '2026-11-30', 10, 'U10', 1, 103, 1, 2, 1, 1);

SELECT setval('seq_pc_classessetting_id', 100);
