/*
 * Builds the data behind several PDA report screens by running parameterized Oracle queries and
 * packing their DataTables into the DataSet of a ServiceResultEntity. Each report method opens its
 * own connection through ClsDbFactory, binds the account, user code and date window as
 * OracleParameters, runs one or more queries in a fixed order, and closes the connection in a
 * finally block when it is still open. Nothing is shared between the methods: each is static and
 * needs only its arguments and the connection string. Most counts come from valid records
 * (valueflag '1') in tp_pm_productiondata, TP_PM_SemiCheck or TP_PM_ScrapProduct. The last method
 * returns 1 or 0 for whether a user holds function rights under one code prefix.
 */
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Newtonsoft.Json;
using Oracle.DataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.IBOSS.PRD.Basics.BaseResources;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {
        #region 窑次出窑工序完成量、良品率统计表


        /// <summary>
        /// Returns two tables for one calendar day: the user's production count per procedure and
        /// goods, then kiln output and good-rate per procedure, kiln and parent goods type for
        /// barcodes that passed procedure rptSProcedureID that day. If the first query finds
        /// nothing, the method returns with status NoDate and no DataSet assigned. If only the
        /// second query is empty, it also returns NoDate, but Data already holds the first table.
        /// </summary>
        public static ServiceResultEntity GetFP00002Data(DataModels.SUserInfo user, int rptSProcedureID, string usercode, DateTime date)
        {
            // Starts as null so the finally block can tell a failed factory call apart from a
            // connection that needs closing.
            IDBConnection dbConn = null;


            #region 条件
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameterlist = new List<OracleParameter>();
                // Drops the time of day so the window is one whole day: a call at 14:30 gives a
                // start of 00:00 that day and an end of 00:00 the next day, with the end excluded
                // in both queries.
                date = date.Date;
            
                #region 查询表头参数



          
                parameterlist.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, date, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, date.AddDays(1), ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":Usercode", OracleDbType.NVarchar2, usercode, ParameterDirection.Input));
                #endregion

                #region 1查询表头
                // Each valid record of the user in the window counts as 1, except modeltype 5
                // records whose SpecialRepairFlag is not '0'. The grouping sets give detail rows
                // (procedure, goods), one subtotal per procedure and one grand total; grouping_id
                // sets bit 2 for procedurename and bit 1 for goodscode, so gid 0 is a detail row,
                // 1 a procedure subtotal labeled 合计 and 3 the grand total labeled 总计. Example: two
                // records for procedure A with goods X and one for A with Y give rows 0/A/X/2,
                // 0/A/Y/1, 1/合计/3 and 3/总计/3.
                string sqlqdgroup = @"
select qdgroup.gid,
       decode(qdgroup.gid, 3, '总计', 1, '合计', 0, qdgroup.procedurename, '') procedurename,
       decode(qdgroup.gid, 0, qdgroup.goodscode, '') goodscode,
       to_char(qdgroup.production) production
  from (select grouping_id(--pcpl.productionlinename,
                           pcp.procedurename,
                           mstgoods.goodscode) gid,
               pcp.procedurename,
               --qd.usercode,
               mstgoods.goodscode,
               sum(qd.production) production
          from (select --pd.barcode,
                 pd.procedureid,
                 pd.goodsid,
                 --pd.userid,
                 --pd.usercode,
                 1 production
                  from tp_pm_productiondata pd
                 where pd.valueflag = '1'
                   and ((pd.modeltype <> 5) or
                       (pd.modeltype = 5 and pd.SpecialRepairFlag = '0'))
                   and pd.Usercode = :Usercode
                   and pd.AccountID = :AccountID
                   AND pd.createtime >= :CreateTimeStart
                   AND pd.createtime < :CreateTimeEnd) qd
          left join tp_pc_procedure pcp
            on pcp.procedureid = qd.procedureid
          left join tp_mst_goods mstgoods
            on mstgoods.goodsid = qd.goodsid
         group by grouping sets((--pcpl.productionlinename,
                                 pcp.procedurename,
                                 mstgoods.goodscode),
                                 pcp.procedurename,())
         order by --pcpl.productionlinename,
                  pcp.procedurename,
                  mstgoods.goodscode) qdgroup";
                DataTable dtqdgroup = dbConn.GetSqlResultToDt(sqlqdgroup, parameterlist.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                           

              
                // An empty first table stops the report here, so the kiln query never runs for a
                // user with no production that day.
                if (dtqdgroup == null || dtqdgroup.Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.NoDate;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(dtqdgroup);

                #endregion

                #region 2窑次统计表
                // Appended to the same list, so the second query gets all five bindings: the four
                // above plus this one.
                parameterlist.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Int32, rptSProcedureID, ParameterDirection.Input));
                // pdbc takes each distinct barcode, kiln and kiln-car batch that passed the report
                // procedure that day, and pdata joins every valid record of the user for that
                // barcode with no date limit, one output row per user procedure. glt keeps the
                // newest modeltype -1 record per barcode and batch, and a unit counts as defective
                // only when a defect on that record names the user's procedure. Rows whose
                // procedure, kiln, goods or goods type has no match are dropped by the inner
                // joins. Goods are rolled up to the type whose code is the first six characters of
                // the item's type code.
                string sqlkw = @"
select qdgroup.gid,
       decode(qdgroup.gid, 7, '总计', 3, '合计', 0, qdgroup.procedurename, '') procedurename,
       decode(qdgroup.gid, 1, '小计', 0, qdgroup.kilncode, '') kilncode,
       decode(qdgroup.gid, 0, qdgroup.goodstypename2, '') goodstypename2,
       to_char(qdgroup.OutKilnCount) OutKilnCount,
       to_char(((qdgroup.GoodCount +qdgroup.BadCount) / qdgroup.OutKilnCount) * 100, '990.00') || '%' GoodPercent
  from (select grouping_id(--pcpl.productionlinename,
                           pcp.procedurename,
                           mstkiln.kilncode,
                           mstgoodstype2.goodstypename) gid,
               pcp.procedurename,
               mstkiln.kilncode,
               mstgoodstype2.goodstypename goodstypename2,
               sum(qd.OutKilnCount) OutKilnCount,
               sum(qd.GoodCount) GoodCount,
               sum(qd.BadCount) BadCount
          from (select --pdbc.barcode,
                 pdata.procedureid,
                 pdbc.goodsid,
                 pdbc.kilnid,
                 1 OutKilnCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid in (5, 6, 7) then
                    0
                   else
                    1
                 end GoodCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid = 5 then
                    1
                   else
                    0
                 end BadCount
                  from (select distinct pd.barcode,
                                        pd.goodsid,
                                        pd.kilnid,
                                        pd.kilncarbatchno
                          from tp_pm_productiondata pd
                         where pd.valueflag = '1'
                           and pd.procedureid = :in_rptSprocedureId 
                           and pd.AccountID = :AccountID
                           and pd.createtime >= :CreateTimeStart
                           and pd.createtime < :CreateTimeEnd
                        ) pdbc
                 inner join (select pd.barcode,
                                    pd.procedureid
                               from tp_pm_productiondata pd
                              where pd.valueflag = '1'
                                and pd.AccountID = :AccountID
                                and pd.usercode = :Usercode
                                and ((pd.modeltype <> 5) or (pd.modeltype = 5 and pd.SpecialRepairFlag = '0')) 
                        ) pdata
                    on pdata.barcode = pdbc.barcode
                  left join (select kcbc.barcode, kcbc.kilncarbatchno, kcbc.goodsleveltypeid, kcbc.productiondataid
                              from (select pd.barcode,
                                           pd.kilncarbatchno,
                                           pd.goodsleveltypeid,
                                           pd.productiondataid,
                                           ROW_NUMBER() OVER(PARTITION BY pd.barcode, pd.kilncarbatchno ORDER BY pd.productiondataid desc) AS dataid
                                      from tp_pm_productiondata pd
                                     where pd.valueflag = '1'
                                       and pd.AccountID = :AccountID
                                       and length(pd.kilncarbatchno) > 0
                                       AND pd.createtime >= :CreateTimeStart
                                       and pd.modeltype = -1) kcbc
                             where kcbc.dataid = 1) glt
                    on pdbc.kilncarbatchno = glt.kilncarbatchno
                   and pdbc.barcode = glt.barcode
                  left join (select distinct productiondataid, defectprocedureid                               from tp_pm_defect def                               where def.valueflag='1'                                and def.AccountID = :AccountID
                                AND def.createtime >= :CreateTimeStart) defect
                    on defect.productiondataid = glt.productiondataid
                   and pdata.procedureid = defect.defectprocedureid) qd
         inner join tp_pc_procedure pcp
            on pcp.procedureid = qd.procedureid
         inner join tp_mst_kiln mstkiln
            on mstkiln.kilnid = qd.kilnid
         inner join tp_mst_goods mstgoods
            on mstgoods.goodsid = qd.goodsid
         inner join tp_mst_goodstype mstgoodstype
            on mstgoodstype.goodstypeid = mstgoods.goodstypeid
         inner join tp_mst_goodstype mstgoodstype2
            on mstgoodstype2.goodstypecode =
               substr(mstgoodstype.goodstypecode, 0, 6)
           and mstgoodstype.AccountID = mstgoodstype2.AccountID
         group by grouping sets((--pcpl.productionlinename,
                                 pcp.procedurename,
                                 mstkiln.kilncode,
                                 mstgoodstype2.goodstypename),
                                (--pcpl.productionlinename,
                                 pcp.procedurename,
                                 mstkiln.kilncode),
                                (--pcpl.productionlinename,
                                 pcp.procedurename),
                                 ())
         order by --pcpl.productionlinename,
                  pcp.procedurename,
                  mstkiln.kilncode,
                  mstgoodstype2.goodstypename
       ) qdgroup
";
                DataTable dtkw = dbConn.GetSqlResultToDt(sqlkw, parameterlist.ToArray());

                // At this point the DataSet already holds the header table, so a caller that sees
                // NoDate may still find one table in Data.
                if (dtkw == null || dtkw.Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.NoDate;
                    return result;
                }
                result.Data.Tables.Add(dtkw);

                #endregion

                return result;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                // The null check covers a factory failure before any connection existed; a
                // connection that was never opened is left as it is.
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
            #endregion
        }
        #endregion

        #region 半成品工序报表
        /// <summary>
        /// Returns four semi-check tables, named rework, ReSemiCheck, NoReSemiCheck and
        /// SemiCheckBad, always added in that order and without any empty-result check, so a caller
        /// gets them even when they have no rows. The date window here includes dateend (&lt;=),
        /// unlike the exclusive end in GetFP00002Data.
        /// </summary>
        public static ServiceResultEntity GetPDARPT000001Data(DataModels.SUserInfo user, string usercode, DateTime datebegin, DateTime dateend)
        {
            IDBConnection dbConn = null;
            #region 条件
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameterlist = new List<OracleParameter>();

                parameterlist.Add(new OracleParameter(":accountid", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":datebegin", OracleDbType.Date, datebegin, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":dateend", OracleDbType.Date, dateend, ParameterDirection.Input));
                // The queries test :usercode IS NULL, so a user code that binds as NULL turns the
                // user filter off. The DateTime arguments are value types, so the date filters
                // always apply.
                parameterlist.Add(new OracleParameter(":usercode", OracleDbType.NVarchar2, usercode, ParameterDirection.Input));
                #endregion

                #region 1返工统计
                // Counts SemiCheckType 1 checks that were not backed out, by rework procedure,
                // originating procedure and goods code, where the rework user is the given user.
                // goodsid is also in the GROUP BY, so one goods code with two goods IDs gives two
                // rows.
                string reworkSql = @"SELECT p.procedurename, op.procedurename overprocedurename, sc.goodscode, COUNT(sc.semicheckid) reworkcount
  FROM TP_PM_SemiCheck sc
 INNER JOIN tp_pc_procedure p
    ON p.procedureid = sc.ReworkProcedureID
 INNER JOIN tp_pc_procedure op
    ON op.procedureid = sc.ProcedureID
 WHERE sc.accountid = :accountid
   AND sc.ValueFlag = '1'
   AND sc.BackOutFlag = '0'
   AND sc.SemiCheckType = 1
   AND (:usercode IS NULL OR sc.reworkusercode = :usercode)
   AND (:datebegin IS NULL OR sc.semichecktime >= :datebegin)
   AND (:dateend IS NULL OR sc.semichecktime <= :dateend)
 GROUP BY p.procedurename, op.procedurename, p.displayno, sc.goodscode, sc.goodsid
 ORDER BY p.displayno, sc.goodscode";
                DataTable reworkDt = dbConn.GetSqlResultToDt(reworkSql, parameterlist.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                reworkDt.TableName = "rework";
                result.Data = new DataSet();
                result.Data.Tables.Add(reworkDt);
                #endregion

                #region 2已去向
                // Covers only checks whose re-check result is set (ReSemiCheckType not 0) and
                // splits them with decode: type 1 adds to qcount and type 2 to unqcount. Example:
                // three checks of types 1, 1 and 2 in one group give qcount 2 and unqcount 1.
                string reSemiCheckSql = @"SELECT p.procedurename, op.procedurename overprocedurename
      ,sc.goodscode
      ,SUM(decode(sc.ReSemiCheckType, 1, 1, 0)) qcount
      ,SUM(decode(sc.ReSemiCheckType, 2, 1, 0)) unqcount
  FROM TP_PM_SemiCheck sc
 INNER JOIN tp_pc_procedure p
    ON p.procedureid = sc.ReworkProcedureID
 INNER JOIN tp_pc_procedure op
    ON op.procedureid = sc.ProcedureID
 WHERE sc.accountid = :accountid
   AND sc.ValueFlag = '1'
   AND sc.BackOutFlag = '0'
   AND sc.SemiCheckType = 1
   AND sc.ReSemiCheckType <> 0
   AND (:usercode IS NULL OR sc.reworkusercode = :usercode)
   AND (:datebegin IS NULL OR sc.semichecktime >= :datebegin)
   AND (:dateend IS NULL OR sc.semichecktime <= :dateend)
 GROUP BY p.procedurename, op.procedurename, p.displayno, sc.goodscode
 ORDER BY p.displayno, sc.goodscode";
                DataTable reSemiCheckDt = dbConn.GetSqlResultToDt(reSemiCheckSql, parameterlist.ToArray());
                reSemiCheckDt.TableName = "ReSemiCheck";
                result.Data.Tables.Add(reSemiCheckDt);
                #endregion

                #region 3未去向
                // Lists checks still waiting for a re-check (ReSemiCheckType 0), with no date
                // condition, so every pending check of the user is counted whatever its check
                // time.
                string noReSemiCheckSql = @"SELECT p.procedurename, op.procedurename overprocedurename
      ,sc.goodscode
      ,COUNT(sc.semicheckid) renocountsum
  FROM TP_PM_SemiCheck sc
 INNER JOIN tp_pc_procedure p
    ON p.procedureid = sc.ReworkProcedureID
 INNER JOIN tp_pc_procedure op
    ON op.procedureid = sc.ProcedureID
 WHERE sc.accountid = :accountid
   AND sc.ValueFlag = '1'
   AND sc.BackOutFlag = '0'
   AND sc.SemiCheckType = 1
   AND sc.ReSemiCheckType = 0
   AND (:usercode IS NULL OR sc.reworkusercode = :usercode)
 GROUP BY p.procedurename, op.procedurename, p.displayno, sc.goodscode
 ORDER BY p.displayno, sc.goodscode";
                // Rebuilt with only the two placeholders this query uses.
                parameterlist.Clear();
                parameterlist.Add(new OracleParameter(":accountid", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":usercode", OracleDbType.NVarchar2, usercode, ParameterDirection.Input));
                DataTable noReSemiCheckDt = dbConn.GetSqlResultToDt(noReSemiCheckSql, parameterlist.ToArray());
                noReSemiCheckDt.TableName = "NoReSemiCheck";
                result.Data.Tables.Add(noReSemiCheckDt);
                #endregion

                #region 4半检坯不良
                // Counts SemiCheckType 2 checks by the procedure named on their defect rows.
                // COUNT(distinct semicheckid) counts a check once even when it has several defects
                // for the same procedure. When a user code is given, the filter on
                // scd.defectusercode drops checks that have no defect rows, because their scd
                // columns are null. With no user code, such checks gather under a null procedure
                // name.
                string badsql = @"SELECT scdp.procedurename, op.procedurename overprocedurename
      ,sc.goodscode
      ,COUNT(distinct sc.semicheckid) badcountsum
  FROM TP_PM_SemiCheck sc
 INNER JOIN tp_pc_procedure op
    ON op.procedureid = sc.ProcedureID
  LEFT JOIN TP_PM_SemiCheckDefect scd
    ON sc.semicheckid = scd.semicheckid
  LEFT JOIN tp_pc_procedure scdp
    ON scdp.procedureid = scd.defectprocedureid
 WHERE sc.accountid = :accountid
   AND sc.ValueFlag = '1'
   AND sc.BackOutFlag = '0'
   AND sc.SemiCheckType = 2
   AND sc.ReSemiCheckType = 0
   AND (:usercode IS NULL OR scd.defectusercode = :usercode)
   AND (:datebegin IS NULL OR sc.semichecktime >= :datebegin)
   AND (:dateend IS NULL OR sc.semichecktime <= :dateend)
 GROUP BY scdp.procedurename, op.procedurename, scdp.displayno, sc.goodscode
 ORDER BY scdp.displayno, sc.goodscode";
                // Rebuilt again so the date placeholders are bound once more next to the account
                // and user code.
                parameterlist.Clear();
                parameterlist.Add(new OracleParameter(":accountid", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":datebegin", OracleDbType.Date, datebegin, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":dateend", OracleDbType.Date, dateend, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":usercode", OracleDbType.NVarchar2, usercode, ParameterDirection.Input));
                DataTable badDt = dbConn.GetSqlResultToDt(badsql, parameterlist.ToArray());
                badDt.TableName = "SemiCheckBad";
                result.Data.Tables.Add(badDt);
                return result;
                #endregion

            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region 成品工序报表
        /// <summary>
        /// Returns one table with one row per goods code and user procedure, for barcodes that
        /// passed procedure rptSProcedureID between datebegin and dateend inclusive. The row source
        /// and defect rules follow the kiln query in GetFP00002Data, but the result is not rolled
        /// up. Level types 7 and 6 are also counted here, as SubstandardCount and ReFireCount.
        /// </summary>
        public static ServiceResultEntity GetPDARPT000002Data(DataModels.SUserInfo user, int rptSProcedureID, string usercode, DateTime datebegin, DateTime dateend)
        {
            IDBConnection dbConn = null;
            #region 条件
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameterlist = new List<OracleParameter>();

                parameterlist.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":DateBegin", OracleDbType.Date, datebegin, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":DateEnd", OracleDbType.Date, dateend, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":Usercode", OracleDbType.NVarchar2, usercode, ParameterDirection.Input));

                // Bound after the other four parameters, in the same list, for the pdbc filter on
                // the report procedure.
                parameterlist.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Int32, rptSProcedureID, ParameterDirection.Input));
                #endregion

                #region 查询
                // Every unit lands in exactly one of GoodCount, BadCount (level 5), ReFireCount
                // (6) or SubstandardCount (7), so the four add up to OutKilnCount. Example: 10
                // units with one level 5, two level 6 and one level 7 give Good 6, pcount 7,
                // PPercent 70.00%, GoodPercent 60.00%, BadPercent 10.00%, ReFirePercent 20.00% and
                // SubstandardPercent 10.00%. The '990.00' format leaves a leading blank where a
                // sign would go.
                string finishedSql = @"select qdgroup.GoodsCode,
       qdgroup.OutKilnCount OutKilnCount,
       qdgroup.GoodCount + qdgroup.BadCount as pcount,
       to_char(((qdgroup.GoodCount +qdgroup.BadCount) / qdgroup.OutKilnCount) * 100, '990.00') || '%' PPercent,
       qdgroup.GoodCount,
       to_char((qdgroup.GoodCount / qdgroup.OutKilnCount) * 100, '990.00') || '%' GoodPercent,
       qdgroup.BadCount,
       to_char((qdgroup.BadCount / qdgroup.OutKilnCount) * 100, '990.00') || '%' BadPercent,
       qdgroup.SubstandardCount,
       to_char((qdgroup.SubstandardCount / qdgroup.OutKilnCount) * 100,
               '990.00') || '%' SubstandardPercent,
       qdgroup.ReFireCount,
       to_char((qdgroup.ReFireCount / qdgroup.OutKilnCount) * 100,
               '990.00') || '%' ReFirePercent
  from (select qd.goodscode || '【' || pcp.procedurename || '】' as GoodsCode,
               sum(qd.OutKilnCount) OutKilnCount,
               sum(qd.GoodCount) GoodCount,
               sum(qd.SubstandardCount) SubstandardCount,
               sum(qd.BadCount) BadCount,
               sum(qd.ReFireCount) ReFireCount
          from (select --pdbc.barcode,
                 pdata.procedureid,
                 pdbc.goodscode,
                 1 OutKilnCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid in (5, 6, 7) then
                    0
                   else
                    1
                 end GoodCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid = 7 then
                    1
                   else
                    0
                 end SubstandardCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid = 6 then
                    1
                   else
                    0
                 end ReFireCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid = 5 then
                    1
                   else
                    0
                 end BadCount
                  from (select distinct pd.barcode,
                                        pd.goodscode,
                                        pd.kilncarbatchno
                          from tp_pm_productiondata pd
                         where pd.valueflag = '1'
                           and pd.procedureid = :in_rptSprocedureId 
                           and pd.AccountID = :AccountID
                           and pd.createtime >= :DateBegin
                           and pd.createtime <= :DateEnd
                        ) pdbc
                 inner join (select pd.barcode,
                                    pd.procedureid
                               from tp_pm_productiondata pd
                              where pd.valueflag = '1'
                                and pd.AccountID = :AccountID
                                and pd.usercode = :Usercode
                                and ((pd.modeltype <> 5) or (pd.modeltype = 5 and pd.SpecialRepairFlag = '0')) 
                        ) pdata
                    on pdata.barcode = pdbc.barcode
                  left join (select kcbc.barcode, kcbc.kilncarbatchno, kcbc.goodsleveltypeid, kcbc.productiondataid
                              from (select pd.barcode,
                                           pd.kilncarbatchno,
                                           pd.goodsleveltypeid,
                                           pd.productiondataid,
                                           ROW_NUMBER() OVER(PARTITION BY pd.barcode, pd.kilncarbatchno ORDER BY pd.productiondataid desc) AS dataid
                                      from tp_pm_productiondata pd
                                     where pd.valueflag = '1'
                                       and pd.AccountID = :AccountID
                                       and length(pd.kilncarbatchno) > 0
                                       AND pd.createtime >= :DateBegin
                                       and pd.modeltype = -1) kcbc
                             where kcbc.dataid = 1) glt
                    on pdbc.kilncarbatchno = glt.kilncarbatchno
                   and pdbc.barcode = glt.barcode
                  left join (select distinct productiondataid, defectprocedureid
                               from tp_pm_defect def
                              where def.valueflag='1'
                                and def.AccountID = :AccountID
                                AND def.createtime >= :DateBegin) defect
                    on defect.productiondataid = glt.productiondataid
                   and pdata.procedureid = defect.defectprocedureid) qd
         inner join tp_pc_procedure pcp
            on pcp.procedureid = qd.procedureid
         group by qd.goodscode, pcp.procedurename, pcp.displayno
         order by pcp.displayno,
                  qd.goodscode
       ) qdgroup
";

                ServiceResultEntity result = new ServiceResultEntity();
                result.Data = new DataSet();
                
                // No empty check here: the table is added even when it has no rows, and the status
                // stays as the constructor sets it.
                DataTable dtFinished = dbConn.GetSqlResultToDt(finishedSql, parameterlist.ToArray());

                result.Data.Tables.Add(dtFinished);
                return result;
                #endregion
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region 成品不良返工统计
        /// <summary>
        /// Returns two tables for scrap records of level type 8 or 9 with ScrapType '0', audited
        /// (auditstatus 1) between datebegin and dateend inclusive. The table "this" holds scraps
        /// where the user is listed as responsible. The table "next" holds scraps where the user is
        /// not responsible, the item was not re-fired, and the user has a production record for the
        /// barcode at or before the scrap's production record. Both are grouped by scrap procedure,
        /// responsible procedure and goods code.
        /// </summary>
        public static ServiceResultEntity GetPDARPT000003Data(DataModels.SUserInfo user, string usercode, DateTime datebegin, DateTime dateend)
        {
            IDBConnection dbConn = null;
            #region 条件
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameterlist = new List<OracleParameter>();

                parameterlist.Add(new OracleParameter(":accountid", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":datebegin", OracleDbType.Date, datebegin, ParameterDirection.Input));
                parameterlist.Add(new OracleParameter(":dateend", OracleDbType.Date, dateend, ParameterDirection.Input));
                // Unlike the semi-check report, both queries compare usercode with plain equality,
                // so a user code that binds as NULL matches no row and both tables come back
                // empty.
                parameterlist.Add(new OracleParameter(":usercode", OracleDbType.NVarchar2, usercode, ParameterDirection.Input));
                #endregion

                #region 1返工统计
                // The left joins to TP_PM_ResponProcedure put a scrap with several responsible
                // procedures under each of them, and one with none under a null rppname.
                // COUNT(sp.barcode) counts joined rows, not distinct barcodes.
                string reworkSql = @"SELECT spp.procedurename sppname
      ,rpp.procedurename rppname
      ,sp.goodscode
      ,COUNT(sp.barcode) scount
  FROM TP_PM_ScrapProduct sp
 INNER JOIN tp_pc_procedure spp
    ON spp.ProcedureID = sp.procedureid
  LEFT JOIN TP_PM_ResponProcedure rp
    ON rp.scrapproductid = sp.scrapproductid
  LEFT JOIN tp_pc_procedure rpp
    ON rp.procedureid = rpp.procedureid
 WHERE sp.accountid = :accountid
   AND sp.auditstatus = 1
   AND sp.valueflag = '1'
   AND sp.GoodsLevelTypeID IN (8, 9)
   AND sp.ScrapType = '0'
   AND EXISTS (SELECT 1
          FROM TP_PM_ScrapResponsible sr
         WHERE sr.scrapproductid = sp.scrapproductid
           AND sr.usercode = :usercode)
   AND sp.AuditDate >= :datebegin
   AND sp.AuditDate <= :dateend
 GROUP BY spp.procedurename
         ,rpp.procedurename
         ,spp.displayno
         ,rpp.displayno
         ,sp.goodscode
 ORDER BY spp.displayno, rpp.displayno, sp.goodscode";
                DataTable reworkDt = dbConn.GetSqlResultToDt(reworkSql, parameterlist.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                reworkDt.TableName = "this";
                result.Data = new DataSet();
                result.Data.Tables.Add(reworkDt);
                #endregion

                #region 2已去向
                // The productiondataid <= condition limits the check to records the user made
                // before or at the scrap entry, so work done on the barcode afterwards does not
                // count. COUNT(DISTINCT) counts each barcode once per group.
                string nextsql = @"SELECT spp.procedurename sppname
      ,rpp.procedurename rppname
      ,sp.goodscode
      ,COUNT(DISTINCT sp.barcode) scount
  FROM TP_PM_ScrapProduct sp
 INNER JOIN tp_pc_procedure spp
    ON spp.ProcedureID = sp.procedureid
  LEFT JOIN TP_PM_ResponProcedure rp
    ON rp.scrapproductid = sp.scrapproductid
  LEFT JOIN tp_pc_procedure rpp
    ON rp.procedureid = rpp.procedureid
 WHERE sp.accountid = :accountid
   AND sp.auditstatus = 1
   AND sp.valueflag = '1'
   AND sp.GoodsLevelTypeID IN (8, 9)
   AND sp.ScrapType = '0'
   AND sp.IsReFire = '0'
   AND NOT EXISTS (SELECT 1
          FROM TP_PM_ScrapResponsible sr
         WHERE sr.scrapproductid = sp.scrapproductid
           AND sr.usercode = :usercode)
   AND EXISTS (SELECT 1
          FROM tp_pm_productiondata pd
         WHERE pd.barcode = sp.barcode
           AND pd.productiondataid <= sp.productiondataid
           AND pd.usercode = :usercode)
   AND sp.AuditDate >= :datebegin
   AND sp.AuditDate <= :dateend
 GROUP BY spp.procedurename
         ,rpp.procedurename
         ,spp.displayno
         ,rpp.displayno
         ,sp.goodscode
 ORDER BY spp.displayno, rpp.displayno, sp.goodscode";
                DataTable nextdt = dbConn.GetSqlResultToDt(nextsql, parameterlist.ToArray());
                nextdt.TableName = "next";
                result.Data.Tables.Add(nextdt);
                return result;
                #endregion

                
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region 安卓端统计成品生产窑次、完成量、良品率
        /// <summary>
        /// Returns 1 when the user has at least one valid function right whose code starts with
        /// 070205, because instr(...) = 1 means the match is at the first position, and 0
        /// otherwise. A right row with FunctionCode '[ALL]' joins to every function, so such a user
        /// passes. The WHERE conditions on F drop the rows the outer join leaves unmatched, so it
        /// behaves like an inner join.
        /// </summary>
        public static int GetStatisticsFinishedProductFuntion(DataModels.SUserInfo userInfo)
        {
            // Created before the try block, so a failing factory call throws straight to the
            // caller and the finally block runs only with a real connection.
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                // This method opens the connection explicitly before its query.
                dbConn.Open();
                string sql = @"SELECT F.Functionlevel,
                              F.FunctionCode,
                              F.FunctionName,
                              F.FullName,
                              F.FunctionFlag,
                              F.FunctionButtonFlag,
                              F.FormName,
                              F.ButtonName
                            FROM TP_MST_UserRight R LEFT OUTER JOIN
                                TP_SYS_Function F ON (R.FunctionCode = F.FunctionCode  OR R.FunctionCode = '[ALL]')
                            WHERE F.ValueFlag = 1 
                                           AND F.FunctionCode NOT LIKE  '0101%'
                                AND F.FunctionCode NOT LIKE  '0102%' and instr(F.FunctionCode, '070205') = 1 /*F.FunctionCode='070205'*/";
                // Appended after the fixed text, so the user filter combines with the function
                // filters through AND.
                sql = sql + " AND R.UserID = :UserID";
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":UserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                };
                DataSet ds = dbConn.GetSqlResultToDs(sql, paras);
                // Checks only the first table of the DataSet, which holds the single query's
                // result; a null DataSet or zero rows gives 0.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }


        #endregion
    }
}
