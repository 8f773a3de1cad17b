-- 基础数据：帐套 1、用户、组织、生产线与工序、工种与员工、产品
INSERT INTO tp_mst_account (accountid, accountcode, workcode) VALUES (1, 'ACC1', 'W1'), (2, 'ACC2', 'W2');

INSERT INTO tp_mst_organization (organizationid, organizationname, organizationfullname) VALUES
    (1, '成型车间', '工厂/成型车间'), (2, '检验车间', '工厂/检验车间');

INSERT INTO tp_mst_user (userid, usercode, username, password, organizationid, isworker, isgroutingworker, limitmac, islocked, remarks, accountid, valueflag) VALUES
    (1, 'SYSTEM', '系统', 'sys', 1, 0, 0, NULL, 0, NULL, 1, 1),
    (2, 'ADMIN', '管理员', 'admin', 1, 0, 0, NULL, 0, NULL, 1, 1),
    (10, 'U10', '张三', 'pw10', 1, 1, 1, 'AA-BB', 0, '成型一组', 1, 1),
    (11, 'U11', '李四', 'pw11', 2, 1, 0, NULL, 0, '检验', 1, 1),
    (12, 'U12', '王五', 'pw12', 2, 0, 0, NULL, 1, NULL, 1, 1),
    (13, 'U13', '赵六', 'pw13', 1, 1, 1, NULL, 0, NULL, 1, 0),
    (20, 'U10', '他帐套', 'pw20', 1, 1, 1, NULL, 0, NULL, 2, 1);

INSERT INTO tp_pc_productionline (productionlineid, productionlinecode, productionlinename) VALUES
    (1, 'PL01', '一线'), (2, 'PL02', '二线');

INSERT INTO tp_pc_procedure (procedureid, procedurecode, procedurename, productionlineid, modeltype, displayno, valueflag) VALUES
    (1, 'P01', '成型', 1, 1, 1, 1),
    (2, 'P02', '修坯', 1, 0, 2, 1),
    (3, 'P03', '装窑', 1, 0, 3, 1),
    (4, 'P04', '出窑检验', 1, -1, 4, 1),
    (5, 'P05', '重烧', 1, 5, 5, 1),
    (6, 'P06', '停用工序', 1, 0, 6, 0),
    (7, 'P07', '包装', 2, 0, 1, 1);

INSERT INTO tp_mst_jobs (jobsid, jobscode, jobsname, accountid) VALUES
    (1, 'J01', '成型工', 1), (2, 'J02', '修坯工', 1), (3, 'J03', '检验工', 1);

INSERT INTO tp_sys_staffstatus (staffstatusid, staffstatusname) VALUES (0, '未入职'), (1, '试用'), (2, '转正'), (3, '离职');

INSERT INTO tp_mst_post (postid, postname) VALUES (1, '操作工');

INSERT INTO tp_hr_staff (staffid, staffcode, staffname, organizationid, jobs, post, staffstatus, accountid, valueflag) VALUES
    (100, 'S100', '员工甲', 1, 1, 1, 2, 1, 1),
    (101, 'S101', '员工乙', 1, 2, 1, 1, 1, 1),
    (102, 'S102', '员工丙', 2, 3, 1, 3, 1, 1),
    (103, 'S103', '员工丁', 1, 1, 1, 2, 1, 1);

INSERT INTO tp_mst_userstaff (userid, staffid, ujobsid) VALUES (10, 100, 1), (10, 101, 2), (11, 102, 3), (11, 103, 1);

INSERT INTO tp_mst_userjobs (userid, jobsid) VALUES (10, 2), (10, 1), (11, 3);

INSERT INTO tp_mst_goodstype (goodstypeid, goodstypecode, goodstypename, accountid) VALUES
    (1, '001', '卫生陶瓷', 1), (2, '001001', '坐便器', 1), (3, '001001001', '连体坐便器', 1), (4, '001002', '洗面器', 1);

INSERT INTO tp_mst_logo (logoid, logocode, logoname, tagcode) VALUES (1, 'LG1', '示例', 'T1');

INSERT INTO tp_mst_goods (goodsid, goodscode, goodsname, goodsspecification, goodsmodel, goodstypeid, glazetypeid, logoid, materialcode, waterlabelcode, ceaseflag, remarks, accountid, valueflag) VALUES
    (1, 'G001', '连体坐便器A', '700*400', 'M-A', 3, 1, 1, 'MAT1', 'WL1', 0, '主打', 1, 1),
    (2, 'G002', '洗面器B', '500*400', 'M-B', 4, 2, 1, 'MAT2', 'WL2', 0, NULL, 1, 1),
    (3, 'G003', '停产坐便器', '700*400', 'M-C', 3, 1, 1, 'MAT3', 'WL3', 1, NULL, 1, 0);
