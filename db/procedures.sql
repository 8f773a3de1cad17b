-- IBOSS PRD: the functions and stored procedures that the PDA service calls (PL/pgSQL, Oracle names).
-- A RefCursor output is an OUT refcursor opened with OPEN … FOR SELECT.

-- 帐务日期：当天
CREATE FUNCTION fun_cmn_getaccountdate(in_accountID integer) RETURNS timestamp(0)
    LANGUAGE sql STABLE AS 'SELECT trunc(sysdate())';

-- 扫描的条码（条码或外标签）对应的帐套有效注浆条码，没有时为 NULL
CREATE FUNCTION FUN_CMN_GetBarCode(in_barcode varchar, in_barcodeType varchar, in_accountID integer) RETURNS varchar
    LANGUAGE sql STABLE AS $$
    SELECT d.barcode
      FROM tp_pm_groutingdailydetail d
     WHERE d.accountid = in_accountID
       AND d.valueflag = 1
       AND (d.barcode = in_barcode OR d.outlabelcode = in_barcode)
     LIMIT 1
$$;

-- PDA 生产线菜单：用户可操作（工序权限 -1 为全部）的有效工序
CREATE FUNCTION PRO_PDA_GetProductionLineMenu(in_userID integer, OUT out_result refcursor)
    LANGUAGE plpgsql AS $$
BEGIN
    OPEN out_result FOR
    SELECT pl.productionlineid, pl.productionlinecode, pl.productionlinename,
           p.procedureid, p.procedurecode, p.procedurename, p.modeltype
      FROM tp_pc_procedure p
     INNER JOIN tp_pc_productionline pl ON pl.productionlineid = p.productionlineid
     WHERE p.valueflag = 1
       AND EXISTS (SELECT 1
                     FROM tp_mst_userpurview t
                    WHERE t.purviewtype = 10
                      AND t.userid = in_userID
                      AND (t.purviewid = -1 OR t.purviewid = p.procedureid))
     ORDER BY pl.productionlinecode, p.displayno;
END $$;

-- 工序及其生产线
CREATE FUNCTION pro_pm_searchProcedurbyID(in_procedureID integer, OUT out_result refcursor)
    LANGUAGE plpgsql AS $$
BEGIN
    OPEN out_result FOR
    SELECT p.procedureid, p.procedurecode, p.procedurename,
           pl.productionlineid, pl.productionlinecode, pl.productionlinename
      FROM tp_pc_procedure p
      LEFT JOIN tp_pc_productionline pl ON pl.productionlineid = p.productionlineid
     WHERE p.procedureid = in_procedureID;
END $$;

-- 查询用户（给出的条件全部满足；in_userID 为查询者）
CREATE FUNCTION PRO_MST_SearchUser(in_accountID integer, in_userID integer, in_userCode varchar, in_userName varchar,
    in_organizationID integer, in_remarks varchar, in_limitMAC varchar, in_isWorker integer,
    OUT rs_result refcursor, in_ValueFlag integer, in_IsLocked integer)
    LANGUAGE plpgsql AS $$
BEGIN
    OPEN rs_result FOR
    SELECT u.userid, u.usercode, u.username, u.organizationid, o.organizationname, u.isworker,
           u.isgroutingworker, u.limitmac, u.islocked, u.remarks, u.valueflag
      FROM tp_mst_user u
      LEFT JOIN tp_mst_organization o ON o.organizationid = u.organizationid
     WHERE u.accountid = in_accountID
       AND (in_userCode IS NULL OR instr(u.usercode, in_userCode) > 0)
       AND (in_userName IS NULL OR instr(u.username, in_userName) > 0)
       AND (in_organizationID IS NULL OR u.organizationid = in_organizationID)
       AND (in_remarks IS NULL OR instr(u.remarks, in_remarks) > 0)
       AND (in_limitMAC IS NULL OR instr(u.limitmac, in_limitMAC) > 0)
       AND (in_isWorker IS NULL OR u.isworker = in_isWorker)
       AND (in_ValueFlag IS NULL OR u.valueflag = in_ValueFlag)
       AND (in_IsLocked IS NULL OR u.islocked = in_IsLocked)
     ORDER BY u.usercode;
END $$;

-- 入仓登记/质检单（用户在单据人员中）
CREATE FUNCTION PRO_PM_GetInCheckedPDA(in_inCheckedNo varchar, in_inCheckedName varchar, in_remarks varchar,
    in_begindate timestamp, in_enddate timestamp, OUT out_result refcursor, in_accountID integer, in_userID integer)
    LANGUAGE plpgsql AS $$
BEGIN
    OPEN out_result FOR
    SELECT ic.incheckedid, ic.incheckedno, ic.incheckedname, ic.accountdate, ic.remarks, ic.createtime,
           u.username AS createusername, u.usercode AS createusercode
      FROM tp_pm_inchecked ic
      LEFT JOIN tp_mst_user u ON ic.createuserid = u.userid
     WHERE ic.valueflag = 1
       AND ic.accountid = in_accountID
       AND (in_inCheckedNo IS NULL OR instr(ic.incheckedno, in_inCheckedNo) > 0)
       AND ic.createtime >= in_begindate
       AND ic.createtime <= in_enddate
       AND (in_inCheckedName IS NULL OR instr(ic.incheckedname, in_inCheckedName) > 0)
       AND (in_remarks IS NULL OR instr(ic.remarks, in_remarks) > 0)
       AND EXISTS (SELECT 1 FROM tp_pm_incheckeduser icu WHERE icu.userid = in_userID AND icu.incheckedid = ic.incheckedid)
     ORDER BY ic.incheckedid DESC;
END $$;

-- 查询产品（给出的条件全部满足，产品类别代码为前缀）及其图片
CREATE FUNCTION PRO_MST_SerachGoods(account integer, goodsID integer, goodsCode varchar, goodsName varchar,
    goodsSpecification varchar, goodsModel varchar, goodsTypeCode varchar, glazeTypeID integer, ceaseFlag integer,
    remarks varchar, valueFlag integer, OUT rs_result refcursor, OUT rs_result_img refcursor)
    LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    v_goodsIDs integer[];
BEGIN
    SELECT array_agg(g.goodsid) INTO v_goodsIDs
      FROM tp_mst_goods g
      LEFT JOIN tp_mst_goodstype gt ON gt.goodstypeid = g.goodstypeid
     WHERE g.accountid = account
       AND (goodsID IS NULL OR g.goodsid = goodsID)
       AND (goodsCode IS NULL OR instr(g.goodscode, goodsCode) > 0)
       AND (goodsName IS NULL OR instr(g.goodsname, goodsName) > 0)
       AND (goodsSpecification IS NULL OR instr(g.goodsspecification, goodsSpecification) > 0)
       AND (goodsModel IS NULL OR instr(g.goodsmodel, goodsModel) > 0)
       AND (goodsTypeCode IS NULL OR instr(gt.goodstypecode, goodsTypeCode) = 1)
       AND (glazeTypeID IS NULL OR g.glazetypeid = glazeTypeID)
       AND (ceaseFlag IS NULL OR g.ceaseflag = ceaseFlag)
       AND (remarks IS NULL OR instr(g.remarks, remarks) > 0)
       AND (valueFlag IS NULL OR g.valueflag = valueFlag);

    OPEN rs_result FOR
    SELECT g.goodsid, g.goodscode, g.goodsname, g.goodsspecification, g.goodsmodel, gt.goodstypecode,
           gt.goodstypename, g.glazetypeid, g.ceaseflag, g.remarks, g.valueflag
      FROM tp_mst_goods g
      LEFT JOIN tp_mst_goodstype gt ON gt.goodstypeid = g.goodstypeid
     WHERE g.goodsid = ANY (v_goodsIDs)
     ORDER BY g.goodscode;

    OPEN rs_result_img FOR
    SELECT gi.goodsid, gi.imagepath
      FROM tp_mst_goodsimage gi
     WHERE gi.goodsid = ANY (v_goodsIDs)
     ORDER BY gi.goodsid;
END $$;

-- 当天该用户在该工序的生产数据按窑车统计
CREATE FUNCTION PRO_PM_StatisticsKilnCar(in_procedureid integer, in_userid integer, OUT rs_result refcursor)
    LANGUAGE plpgsql AS $$
BEGIN
    OPEN rs_result FOR
    SELECT pd.kilncarcode, count(pd.productiondataid) AS count
      FROM tp_pm_productiondata pd
     WHERE pd.procedureid = in_procedureid
       AND pd.createuserid = in_userid
       AND pd.accountdate = trunc(sysdate())
       AND pd.valueflag = 1
     GROUP BY pd.kilncarcode
     ORDER BY pd.kilncarcode;
END $$;

-- 产品跟踪：注浆信息、产品去向和生产记录
CREATE FUNCTION PRO_PM_StatisticsProductTrack(in_barcode varchar, in_accountID integer, OUT out_goodsCode varchar,
    OUT out_groutingUserCode varchar, OUT out_mouldCode varchar, OUT out_groutingNum varchar,
    OUT out_goodsEnding varchar, OUT rs_result refcursor)
    LANGUAGE plpgsql AS $$
BEGIN
    SELECT d.goodscode, d.usercode, d.groutingmouldcode, d.groutingcount
      INTO out_goodsCode, out_groutingUserCode, out_mouldCode, out_groutingNum
      FROM tp_pm_groutingdailydetail d
     WHERE d.barcode = in_barcode
       AND d.accountid = in_accountID
       AND d.valueflag = 1;

    out_goodsEnding := CASE
        WHEN EXISTS (SELECT 1 FROM tp_pm_inproduction i WHERE i.barcode = in_barcode) THEN '在产'
        WHEN EXISTS (SELECT 1 FROM tp_pm_finishedproduct f WHERE f.barcode = in_barcode AND f.valueflag = 1) THEN '成品'
        WHEN EXISTS (SELECT 1 FROM tp_pm_scrapproduct s WHERE s.barcode = in_barcode AND s.auditstatus = 1 AND s.valueflag = 1) THEN '报废'
        ELSE '' END;

    OPEN rs_result FOR
    SELECT pd.procedurename, pd.usercode AS productionusercode, cu.usercode AS createusercode, pd.createtime
      FROM tp_pm_productiondata pd
      LEFT JOIN tp_mst_user cu ON cu.userid = pd.createuserid
     WHERE pd.barcode = in_barcode
       AND pd.accountid = in_accountID
       AND pd.valueflag = 1
     ORDER BY pd.productiondataid;
END $$;

-- 成型工泥坯结算的注浆明细：成瓷、泥损、损瓷、重烧标识
CREATE FUNCTION FUN_P2_GetGUserPDetail(in_AccountID integer, in_UserCode varchar, in_GoodsCode varchar,
    in_MonthBegin timestamp, in_NextMonth timestamp)
    RETURNS TABLE (barcode varchar, groutingdate timestamp(0), mouldcode varchar, goodscode varchar,
                   cc integer, ns integer, sc integer, rc integer)
    LANGUAGE sql STABLE AS $$
    SELECT d.barcode, d.groutingdate, d.groutingmouldcode, d.goodscode,
           CASE WHEN EXISTS (SELECT 1 FROM tp_pm_finishedproduct f
                              WHERE f.barcode = d.barcode AND f.valueflag = 1) THEN 1 ELSE 0 END,
           CASE WHEN d.scrapflag = 1 THEN 1 ELSE 0 END,
           CASE WHEN EXISTS (SELECT 1 FROM tp_pm_scrapproduct s
                              WHERE s.barcode = d.barcode AND s.auditstatus = 1 AND s.valueflag = 1) THEN 1 ELSE 0 END,
           CASE WHEN EXISTS (SELECT 1 FROM tp_pm_productiondata pd
                              WHERE pd.barcode = d.barcode AND pd.isrefire = 1 AND pd.valueflag = 1) THEN 1 ELSE 0 END
      FROM tp_pm_groutingdailydetail d
     WHERE d.accountid = in_AccountID
       AND d.usercode = in_UserCode
       AND (in_GoodsCode IS NULL OR d.goodscode = in_GoodsCode)
       AND d.valueflag = 1
       AND d.groutingdate >= in_MonthBegin
       AND d.groutingdate < in_NextMonth
$$;

-- 泥坯结算：按产品统计
CREATE FUNCTION PRO_P2_GetGUserPInfoByMonth(in_AccountID integer, in_UserCode varchar, in_MonthBegin timestamp,
    in_NextMonth timestamp, OUT out_DataM refcursor)
    LANGUAGE plpgsql AS $$
BEGIN
    OPEN out_DataM FOR
    SELECT t.goodscode, count(*) AS groutingcount, sum(t.cc) AS cccount, sum(t.ns) AS nscount,
           sum(t.sc) AS sccount, sum(t.rc) AS rccount
      FROM FUN_P2_GetGUserPDetail(in_AccountID, in_UserCode, NULL, in_MonthBegin, in_NextMonth) t
     GROUP BY t.goodscode
     ORDER BY t.goodscode;
END $$;

-- 泥坯结算：成瓷、泥损、损瓷、重烧明细
CREATE FUNCTION PRO_P2_GetGUserPInfoByDetail(in_AccountID integer, in_UserCode varchar, in_GoodsCode varchar,
    in_MonthBegin timestamp, in_NextMonth timestamp, OUT out_DataCC refcursor, OUT out_DataNS refcursor,
    OUT out_DataSC refcursor, OUT out_DataRC refcursor)
    LANGUAGE plpgsql AS $$
BEGIN
    OPEN out_DataCC FOR SELECT t.barcode, t.groutingdate, t.mouldcode, t.goodscode
      FROM FUN_P2_GetGUserPDetail(in_AccountID, in_UserCode, in_GoodsCode, in_MonthBegin, in_NextMonth) t
     WHERE t.cc = 1 ORDER BY t.barcode;
    OPEN out_DataNS FOR SELECT t.barcode, t.groutingdate, t.mouldcode, t.goodscode
      FROM FUN_P2_GetGUserPDetail(in_AccountID, in_UserCode, in_GoodsCode, in_MonthBegin, in_NextMonth) t
     WHERE t.ns = 1 ORDER BY t.barcode;
    OPEN out_DataSC FOR SELECT t.barcode, t.groutingdate, t.mouldcode, t.goodscode
      FROM FUN_P2_GetGUserPDetail(in_AccountID, in_UserCode, in_GoodsCode, in_MonthBegin, in_NextMonth) t
     WHERE t.sc = 1 ORDER BY t.barcode;
    OPEN out_DataRC FOR SELECT t.barcode, t.groutingdate, t.mouldcode, t.goodscode
      FROM FUN_P2_GetGUserPDetail(in_AccountID, in_UserCode, in_GoodsCode, in_MonthBegin, in_NextMonth) t
     WHERE t.rc = 1 ORDER BY t.barcode;
END $$;
