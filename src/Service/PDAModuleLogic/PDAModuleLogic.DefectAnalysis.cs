/*
 * Supports scrap (defect) analysis for the PDA module. GetDefectData resolves a scanned code to a
 * barcode through a database function and checks that the barcode has a qualifying
 * finished-product row. It then builds one PDADefectData from the product's grouting details, its
 * qualifying production records, their defects and each defect's responsible staff. SaveDefectData
 * works inside one transaction: it copies the current production row under a new sequence ID
 * stamped with the saving user, then sets the old row, its defects and their responsible rows to
 * VALUEFLAG '0'. It then writes the submitted defects against the new row through AddDefect, using
 * line and procedure fields that GetProcedureByID supplies. Both public methods report expected
 * failures in a ServiceResultEntity and let exceptions propagate after closing their connection.
 */
using System;
using System.Data;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using Brisalin.IBOSS.PRD.Basics.BaseResources;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Basics.Library;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    /// <summary>
    /// PDA操作逻辑类
    /// </summary>
    public partial class PDAModuleLogic
    {
        #region 废品分析--查询
        /// <summary>
        /// 废品分析--查询
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <param name="sUserInfo">操作扫码用户</param>
        /// <returns></returns>
        public static ServiceResultEntity GetDefectData(string barcode, SUserInfo sUserInfo)
        {
            // Each call creates its own connection, and the finally block closes it on every exit,
            // including the early returns that carry failure results.
            IDBConnection oracleServiceConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                oracleServiceConn.Open();
                ServiceResultEntity result = new ServiceResultEntity();

                // Stays null when the function returns no row. A null bind never matches in the
                // finished-product check below, so the call then ends with OtherStatus -11.
                string sqlBarcode = null;
                // The scanned text is not used as the barcode directly. FUN_CMN_GetBarCode is
                // evaluated with the caller's account ID, and its single result replaces the
                // scanned text in every later query.
                string sql = "select FUN_CMN_GetBarCode(:barcode, null, :accountid) From DUAL";
                OracleParameter[] parameter = new OracleParameter[] {
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                    ,new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                };
                DataSet ds = oracleServiceConn.GetSqlResultToDs(sql, parameter);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sqlBarcode = ds.Tables[0].Rows[0][0].ToString();

                }

                // The resolved barcode must have a valid finished-product row whose goods level
                // type is 4 or 5; otherwise nothing further is read.
                sql = @" SELECT 1
                                  FROM TP_PM_FINISHEDPRODUCT F
                                 WHERE F.VALUEFLAG = 1
                                       AND F.GOODSLEVELTYPEID IN (4,5)
                                       AND F.BARCODE = :BARCODE";
                parameter = new OracleParameter[] {
                        new OracleParameter(":BARCODE", OracleDbType.NVarchar2, sqlBarcode, ParameterDirection.Input)
                    };
                DataSet dsResult = oracleServiceConn.GetSqlResultToDs(sql, parameter);
                // OtherStatus tells the caller which failure occurred: -11 here when the product
                // does not pass this check, -12 below when no grouting detail exists.
                if (dsResult == null || dsResult.Tables.Count == 0 || dsResult.Tables[0].Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.Failure;
                    result.OtherStatus = -11;
                    result.Message = "条码【" + barcode + "】,不符合条件";
                    return result;
                }

                // Product header: one row per valid grouting detail of the barcode. The logo is
                // formatted as 'name[code]' and the grouting date as 'yyyy-mm-dd(batchno)', for
                // example '2-1' batch on a date becomes 'yyyy-mm-dd(2-1)'.
                sql = @"SELECT GD.BARCODE,
                               GOODSTYPE.GOODSTYPENAME,
                               GD.GOODSID,
                               GD.GOODSCODE,
                               L.LOGONAME || '[' || L.LOGOCODE || ']' AS LOGONAME,
                               TO_CHAR(GD.GROUTINGDATE, 'yyyy-mm-dd') || '(' || GD.GROUTINGBATCHNO || ')' AS GROUTINGDATE,
                               GD.USERCODE,
                               GD.GROUTINGMOULDCODE
                          FROM TP_PM_GROUTINGDAILYDETAIL GD
                         INNER JOIN TP_MST_LOGO L
                            ON GD.LOGOID = L.LOGOID
                         INNER JOIN TP_MST_GOODS GOODS
                            ON GD.GOODSID = GOODS.GOODSID
                         INNER JOIN TP_MST_GOODSTYPE GOODSTYPE
                            ON GOODSTYPE.GOODSTYPEID = GOODS.GOODSTYPEID
                         WHERE GD.VALUEFLAG = '1' 
                           AND GD.BARCODE = :BARCODE";
                // Reuses the parameter array built for the check above, so the same :BARCODE
                // binding with the resolved barcode applies here.
                dsResult = oracleServiceConn.GetSqlResultToDs(sql, parameter);
                if (dsResult != null && dsResult.Tables[0].Rows.Count > 0)
                {
                    PDADefectData pdaDefectData = new PDADefectData();
                    // The header table is passed through unchanged, so if several grouting rows
                    // match, all of them are returned.
                    pdaDefectData.PDAGoodsDataTotal = dsResult.Tables[0];

                    // Only production records with MODELTYPE -1 and goods level type 5 or 6 become
                    // entries of the analysis; each one becomes a PDADefectDataDetail.
                    sql = @"SELECT PD.PRODUCTIONDATAID,
                                   PD.PROCEDUREID,
                                   PD.PROCEDURENAME,
                                   PD.USERCODE AS PROCEDUREUSERCODE,
                                   TO_CHAR(PD.CREATETIME, 'yyyy-mm-dd') AS PROCEDURETIME,
                                   GLT.GOODSLEVELTYPENAME,
                                   PD.ISREFIRE,
                                   PD.SPECIALREPAIRFLAG
                              FROM TP_PM_PRODUCTIONDATA PD
                              LEFT JOIN TP_SYS_GOODSLEVELTYPE GLT
                                ON PD.GOODSLEVELTYPEID = GLT.GOODSLEVELTYPEID
                             WHERE PD.MODELTYPE = -1
                               AND PD.VALUEFLAG = '1'
                               AND PD.GOODSLEVELTYPEID IN (5, 6)
                               AND PD.BARCODE = :BARCODE";
                    // Still uses the barcode array. The loop below overwrites parameter, so every
                    // query after this point builds its own array.
                    dsResult = oracleServiceConn.GetSqlResultToDs(sql, parameter);
                    if (dsResult != null && dsResult.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in dsResult.Tables[0].Rows)
                        {
                            // The ProductionDataID read from this converted row is what keys the
                            // defect query below.
                            PDADefectDataDetail pdaDefectDataDetail = DataConvert.DataRowConvertToObject<PDADefectDataDetail>(dataRow);

                            // Defects of one production record, with job name and fine code joined
                            // in when present. The PD join repeats the MODELTYPE and VALUEFLAG
                            // filters but accepts goods level types 4, 5 and 6.
                            sql = @"SELECT D.PRODUCTIONDEFECTID,
                                           D.DEFECTID,
                                           D.DEFECTCODE,
                                           D.DEFECTNAME,
                                           D.DEFECTPOSITIONID,
                                           D.DEFECTPOSITIONCODE,
                                           D.DEFECTPOSITIONNAME,
                                           D.DEFECTPROCEDUREID,
                                           D.DEFECTPROCEDURECODE,
                                           D.DEFECTPROCEDURENAME,
                                           D.DEFECTUSERID,
                                           D.DEFECTUSERCODE,
                                           D.DEFECTUSERNAME,
                                           D.DEFECTJOBS,
                                           J.JOBSNAME AS DEFECTJOBSNAME,
                                           D.DEFECTFINE,
                                           DF.DEFECTFINECODE,
                                           D.DEFECTDEDUCTIONNUM,
                                           D.SPECIALDEFECT
                              FROM TP_PM_PRODUCTIONDATA PD
                              INNER JOIN TP_PM_DEFECT D
                                ON PD.PRODUCTIONDATAID = D.PRODUCTIONDATAID
                              LEFT JOIN TP_MST_JOBS J
                                ON J.JOBSID = D.DEFECTJOBS
                              LEFT JOIN TP_MST_DEFECTFINE DF
                                ON DF.DEFECTFINEID = D.DEFECTFINE
                             WHERE PD.MODELTYPE = -1
                               AND PD.VALUEFLAG = '1'
                               AND PD.GOODSLEVELTYPEID IN (4, 5, 6)
                               AND PD.PRODUCTIONDATAID = :PRODUCTIONDATAID";

                            parameter = new OracleParameter[] {
                                new OracleParameter(":PRODUCTIONDATAID", OracleDbType.NVarchar2, pdaDefectDataDetail.ProductionDataID, ParameterDirection.Input)
                            };
                            DataTable dataTable = oracleServiceConn.GetSqlResultToDt(sql, parameter);
                            // The defect list is built from the same table that the loop below
                            // walks, so ProductionDefects[i] and Rows[i] describe the same defect,
                            // and responsible lists are attached by that shared index.
                            pdaDefectDataDetail.ProductionDefects = DataConvert.TableConvertToObject<PDADefectEntity>(dataTable);

                            if (dataTable != null && dataTable.Rows.Count > 0)
                            {
                                int productionDefectID = 0;
                                // For example, a record with two defects gets row 0's responsibles
                                // in ProductionDefects[0] and row 1's in ProductionDefects[1];
                                // each defect costs one extra query.
                                for (int i = 0; i < dataTable.Rows.Count; i++)
                                {
                                    // The ID is read as text and parsed, so a null column gives an
                                    // empty string, int.Parse throws, and the whole call fails.
                                    productionDefectID = int.Parse(dataTable.Rows[i]["PRODUCTIONDEFECTID"] + "");

                                    // The LEFT JOIN keeps responsible rows that have no staff
                                    // record; their STAFFNAME is then null.
                                    sql = @"SELECT D.PRODUCTIONDEFECTID,
                                                   D.STAFFID,
                                                   S.STAFFNAME,
                                                   D.USERID,
                                                   D.USERCODE,
                                                   D.STAFFSTATUS,
                                                   D.UJOBSID,
                                                   D.SJOBSID
                                              FROM TP_PM_DEFECTRESPONSIBLE D
                                              LEFT JOIN TP_HR_STAFF S
                                                ON D.STAFFID = S.STAFFID
                                             WHERE PRODUCTIONDEFECTID = :PRODUCTIONDEFECTID";
                                    parameter = new OracleParameter[] {
                                        new OracleParameter(":PRODUCTIONDEFECTID", OracleDbType.Int32, productionDefectID, ParameterDirection.Input)
                                        };
                                    DataTable dtResponsible = oracleServiceConn.GetSqlResultToDt(sql, parameter);
                                    pdaDefectDataDetail.ProductionDefects[i].DefectResponsibles = DataConvert.TableConvertToObject<DefectResponsibleEntity>(dtResponsible);
                                }

                            }
                            pdaDefectData.PDADefectDataDetailList.Add(pdaDefectDataDetail);
                        }
                        // Success is set only when at least one production record was found.
                        // Otherwise Status and Message keep what the new ServiceResultEntity held,
                        // while the header data is still returned below.
                        result.Status = Constant.ServiceResultStatus.Success;
                        result.Message = "条码【" + barcode + "】,查询成功";
                    }

                    // Result carries the header table even when the detail list is empty.
                    result.Result = pdaDefectData;
                }
                else
                {
                    // No grouting detail for the barcode ends the call with OtherStatus -12 and no
                    // Result.
                    result.Status = Constant.ServiceResultStatus.Failure;
                    result.OtherStatus = -12;
                    result.Message = "条码【" + barcode + "】,未查到相应的产品信息";
                    return result;
                }
                return result;
            }
            catch (Exception ex)
            {
                // The exception is passed on to the caller; the finally block still runs first.
                throw ex;
            }
            finally
            {
                // Closing is skipped when the connection never reached the Open state.
                if (oracleServiceConn.ConnState == ConnectionState.Open)
                {
                    oracleServiceConn.Close();
                }
            }
        }
        #endregion

        #region 废品分析--保存
        /// <summary>
        /// 废品分析--保存
        /// </summary>
        /// <param name="productionDataEntity">生产数据原始实体类，包含子集</param>
        /// <param name="sUserInfo">操作PDA用户</param>
        /// <returns></returns>
        public static ServiceResultEntity SaveDefectData(ProductionDataEntity productionDataEntity, SUserInfo sUserInfo)
        {
            // Holds the text returned by AddDefect and stays empty unless a defect write reports a
            // problem.
            string errorMsg = "";
            ServiceResultEntity resultEntity = new ServiceResultEntity();
            // All reads and writes below share this transaction, so the copy, the invalidations
            // and the new defects become permanent together at Commit.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Connect();

                //判断生产数据是否已经失效
                string sql = @"SELECT 1
                                 FROM TP_PM_PRODUCTIONDATA PD
                                WHERE PD.VALUEFLAG = '1'
                                  AND PD.PRODUCTIONDATAID = :PRODUCTIONDATAID";

                OracleParameter[] parameter = new OracleParameter[] {
                    new OracleParameter(":PRODUCTIONDATAID",OracleDbType.Int32,productionDataEntity.ProductionDataID,ParameterDirection.Input)
                };
                DataSet dsPD = oracleTrConn.GetSqlResultToDs(sql, parameter);
                // If the record the client loaded has already been replaced or invalidated, the
                // save is refused and the user is asked to scan again. Nothing has been written at
                // this point.
                if (dsPD == null || dsPD.Tables.Count == 0 || dsPD.Tables[0].Rows.Count == 0)
                {
                    resultEntity.Status = Constant.ServiceResultStatus.Failure;
                    resultEntity.Message = "【此条码生产数据已被修改，请重新扫描此条码】";
                    return resultEntity;
                }

                // The new ID is drawn from the sequence before the insert, so it can be bound into
                // the INSERT and then used to read the new row back.
                sql = "SELECT SEQ_PM_PRODUCTIONDATA_ID.NEXTVAL FROM DUAL";
                string results = oracleTrConn.GetSqlResultToStr(sql, null);
                int newProductionDataID = 0;
                // An empty or non-numeric sequence value ends the save with the MSG_CMN_W001
                // message; still nothing has been written.
                if (string.IsNullOrEmpty(results) || !int.TryParse(results, out newProductionDataID))
                {
                    resultEntity.Status = Constant.ServiceResultStatus.Failure;
                    resultEntity.Message = string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                    return resultEntity;
                }
                int count = 0;
                #region 新生产数据表
                // Copies each listed column of the current valid row, with these exceptions: the
                // ID becomes the new sequence value; USERID, USERCODE, USERNAME, CREATEUSERID and
                // UPDATEUSERID take the saving user; VALUEFLAG is forced to '1'; TAMPERTIME is set
                // to SYSDATE. CREATETIME and UPDATETIME are carried over as they were.
                sql = @"INSERT INTO TP_PM_PRODUCTIONDATA(
                        PRODUCTIONDATAID,
                        BARCODE,
                        CENTRALIZEDBATCHNO,
                        PRODUCTIONLINEID,
                        PRODUCTIONLINECODE,
                        PRODUCTIONLINENAME,
                        PROCEDUREID,
                        PROCEDURECODE,
                        PROCEDURENAME,
                        PROCEDUREMODEL,
                        MODELTYPE,
                        PIECETYPE,
                        ISREWORKED,
                        NODETYPE,
                        ISPUBLICBODY,
                        ISREFIRE,
                        ORGANIZATIONID,
                        GOODSID,
                        GOODSCODE,
                        GOODSNAME,
                        USERID,
                        USERCODE,
                        USERNAME,
                        KILNID,
                        KILNCODE,
                        KILNNAME,
                        KILNCARID,
                        KILNCARCODE,
                        KILNCARNAME,
                        KILNCARBATCHNO,
                        KILNCARPOSITION,
                        REWORKPROCEDUREID,
                        REWORKPROCEDURECODE,
                        REWORKPROCEDURENAME,
                        REMARKS,
                        ACCOUNTDATE,
                        SETTLEMENTFLAG,
                        ACCOUNTID,
                        VALUEFLAG,
                        CREATETIME,
                        CREATEUSERID,
                        UPDATETIME,
                        UPDATEUSERID,
                        OPTIMESTAMP,
                        GOODSLEVELID,
                        GOODSLEVELTYPEID,
                        GROUTINGDATE,
                        GROUTINGMOULDCODE,
                        MOULDCODE,
                        GROUTINGUSERID,
                        GROUTINGUSERCODE,
                        GROUTINGNUM,
                        GROUTINGDAILYID,
                        GROUTINGDAILYDETAILID,
                        GROUTINGLINEID,
                        GROUTINGLINECODE,
                        GROUTINGLINENAME,
                        GMOULDTYPEID,
                        CANMANYTIMES,
                        GROUTINGLINEDETAILID,
                        SPECIALREPAIRFLAG,
                        CLASSESSETTINGID,
                        LOGOID,
                        BACKOUTTIME,
                        BACKOUTUSERID,
                        BACKOUTUSERCODE,
                        CHECKTIME,
                        TAMPERTIME)
                  SELECT :NEWPRODUCTIONDATAID,
                         BARCODE,
                         CENTRALIZEDBATCHNO,
                         PRODUCTIONLINEID,
                         PRODUCTIONLINECODE,
                         PRODUCTIONLINENAME,
                         PROCEDUREID,
                         PROCEDURECODE,
                         PROCEDURENAME,
                         PROCEDUREMODEL,
                         MODELTYPE,
                         PIECETYPE,
                         ISREWORKED,
                         NODETYPE,
                         ISPUBLICBODY,
                         ISREFIRE,
                         ORGANIZATIONID,
                         GOODSID,
                         GOODSCODE,
                         GOODSNAME,
                         :USERID,
                         :USERCODE,
                         :USERNAME,
                         KILNID,
                         KILNCODE,
                         KILNNAME,
                         KILNCARID,
                         KILNCARCODE,
                         KILNCARNAME,
                         KILNCARBATCHNO,
                         KILNCARPOSITION,
                         REWORKPROCEDUREID,
                         REWORKPROCEDURECODE,
                         REWORKPROCEDURENAME,
                         REMARKS,
                         ACCOUNTDATE,
                         SETTLEMENTFLAG,
                         ACCOUNTID,
                         '1',
                         CREATETIME,
                         :CREATEUSERID,
                         UPDATETIME,
                         :UPDATEUSERID,
                         OPTIMESTAMP,
                         GOODSLEVELID,
                         GOODSLEVELTYPEID,
                         GROUTINGDATE,
                         GROUTINGMOULDCODE,
                         MOULDCODE,
                         GROUTINGUSERID,
                         GROUTINGUSERCODE,
                         GROUTINGNUM,
                         GROUTINGDAILYID,
                         GROUTINGDAILYDETAILID,
                         GROUTINGLINEID,
                         GROUTINGLINECODE,
                         GROUTINGLINENAME,
                         GMOULDTYPEID,
                         CANMANYTIMES,
                         GROUTINGLINEDETAILID,
                         SPECIALREPAIRFLAG,
                         CLASSESSETTINGID,
                         LOGOID,
                         BACKOUTTIME,
                         BACKOUTUSERID,
                         BACKOUTUSERCODE,
                         CHECKTIME,
                         SYSDATE
                    FROM TP_PM_PRODUCTIONDATA
                   WHERE VALUEFLAG = '1'
                     AND PRODUCTIONDATAID = :PRODUCTIONDATAID";

                // Bind names must match the placeholders above. :PRODUCTIONDATAID is the old ID
                // and selects the source row, while :NEWPRODUCTIONDATAID is the new one.
                parameter = new OracleParameter[] {
                    new OracleParameter(":NEWPRODUCTIONDATAID",OracleDbType.Int32,newProductionDataID,ParameterDirection.Input),
                    new OracleParameter(":USERID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                    new OracleParameter(":USERCODE",OracleDbType.Varchar2,sUserInfo.UserCode,ParameterDirection.Input),
                    new OracleParameter(":USERNAME",OracleDbType.Varchar2,sUserInfo.UserName,ParameterDirection.Input),
                    new OracleParameter(":CREATEUSERID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                    new OracleParameter(":UPDATEUSERID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                    new OracleParameter(":PRODUCTIONDATAID",OracleDbType.Int32,productionDataEntity.ProductionDataID,ParameterDirection.Input)
                };
                    // count adds up the affected-row totals of this insert and the updates that
                    // follow.
                    count = oracleTrConn.ExecuteNonQuery(sql, parameter);

                //验证新增的是否成功和获取成功的数据对象
                sql = @"SELECT *
                      FROM TP_PM_PRODUCTIONDATA PD
                     WHERE PD.VALUEFLAG = '1'
                       AND PD.PRODUCTIONDATAID = :PRODUCTIONDATAID";

                parameter = new OracleParameter[] {
                        new OracleParameter(":PRODUCTIONDATAID",OracleDbType.Int32,newProductionDataID,ParameterDirection.Input)
                };
                // Reading the new row back confirms the insert. It also supplies the copied
                // barcode, goods, user, remarks and times that the defects take over below.
                DataTable dtProductionData = oracleTrConn.GetSqlResultToDt(sql, parameter);
                ProductionDataEntity newProductionDataEntity;
                if (dtProductionData != null && dtProductionData.Rows.Count > 0)
                {
                    newProductionDataEntity = DataConvert.DataRowConvertToObject<ProductionDataEntity>(dtProductionData.Rows[0]);
                }
                else
                {
                    // If the copy produced no row, the method returns before any invalidation;
                    // Commit is not reached on this path, and the finally block disconnects.
                    resultEntity.Status = Constant.ServiceResultStatus.Failure;
                    resultEntity.Message = "【此条码生产数据已被修改，请重新扫描此条码】";
                    return resultEntity;
                }

                #endregion

                #region  失效原数据
                // The original row is set to '0' only after its copy exists, so the valid version
                // of this record is now the new row.
                sql = @"UPDATE TP_PM_PRODUCTIONDATA
                   SET VALUEFLAG = '0'
                 WHERE PRODUCTIONDATAID = :PRODUCTIONDATAID";

                // This array binds the old ID, and the two defect updates that follow reuse it
                // unchanged.
                parameter = new OracleParameter[] {
                        new OracleParameter(":PRODUCTIONDATAID",OracleDbType.Int32,productionDataEntity.ProductionDataID,ParameterDirection.Input)
                    };
                count += oracleTrConn.ExecuteNonQuery(sql, parameter);

                //缺陷信息失效
                sql = @"UPDATE TP_PM_DEFECT
                   SET VALUEFLAG = '0'
                 WHERE PRODUCTIONDATAID = :PRODUCTIONDATAID";
                // Old defects are switched off rather than deleted; the submitted defects are
                // inserted fresh against the new ID further down.
                count += oracleTrConn.ExecuteNonQuery(sql, parameter);

                // The subquery selects defects by production ID without a VALUEFLAG condition, so
                // it still finds the defects just set to '0'; that is why running it after the
                // previous update works.
                sql = @"UPDATE TP_PM_DEFECTRESPONSIBLE A
                   SET A.VALUEFLAG = '0'
                 WHERE A.PRODUCTIONDEFECTID IN
                       (SELECT PRODUCTIONDEFECTID
                          FROM TP_PM_DEFECT
                         WHERE PRODUCTIONDATAID = :PRODUCTIONDATAID)";
                count += oracleTrConn.ExecuteNonQuery(sql, parameter);
                #endregion

                #region 新增新的缺陷信息
                // A null defect list leaves the new record with no valid defects, because the old
                // ones were invalidated above.
                if (productionDataEntity.ProductionDefects != null)
                {
                    // Line and procedure fields of each new defect come from the submitted
                    // entity's procedure, read inside the same transaction. A null result makes
                    // the first property read in the loop throw when the list has items, and the
                    // catch then rolls back.
                    ProcedureEntity procedure = GetProcedureByID(oracleTrConn, productionDataEntity.ProcedureID);
                    // Descending order puts the largest defect ID of the old record first. That
                    // value is the fallback ID for submitted defects that carry 0.
                    sql = @"SELECT PRODUCTIONDEFECTID
      FROM TP_PM_DEFECT
     WHERE PRODUCTIONDATAID = :PRODUCTIONDATAID
     ORDER BY PRODUCTIONDEFECTID DESC";

                    parameter = new OracleParameter[] {
                                new OracleParameter(":PRODUCTIONDATAID",OracleDbType.Int32,productionDataEntity.ProductionDataID,ParameterDirection.Input)
                            };
                    string productDefectID = oracleTrConn.GetSqlResultToStr(sql, parameter);
                    int productionDefectID = 0;
                    // With no old defects the fallback stays 0.
                    if (!string.IsNullOrEmpty(productDefectID))
                    {
                        productionDefectID = int.Parse(productDefectID);
                    }
                    // Each submitted defect is pointed at the new production ID and takes the new
                    // row's barcode, user, goods and remarks before AddDefect writes it.
                    foreach (ProductionDefectEntity productionDefect in productionDataEntity.ProductionDefects)
                    {
                        productionDefect.ProductionDataID = newProductionDataID;
                        productionDefect.BarCode = newProductionDataEntity.Barcode;
                        productionDefect.ProductionLineID = procedure.ProductionLineID;
                        productionDefect.ProductionLineCode = procedure.ProductionlineCode;
                        productionDefect.ProductionLineName = procedure.ProductionlineName;
                        productionDefect.ProcedureID = procedure.ProcedureID;
                        productionDefect.ProcedureCode = procedure.ProcedureCode;
                        productionDefect.ProcedureName = procedure.ProcedureName;
                        productionDefect.UserID = newProductionDataEntity.UserID;
                        productionDefect.UserCode = newProductionDataEntity.UserCode;
                        productionDefect.UserName = newProductionDataEntity.UserName;
                        productionDefect.GoodsID = newProductionDataEntity.GoodsID;
                        productionDefect.GoodsCode = newProductionDataEntity.GoodsCode;
                        productionDefect.GoodsName = newProductionDataEntity.GoodsName;
                        productionDefect.Remarks = newProductionDataEntity.Remarks;
                        // A null or empty flag is stored as "0".
                        productionDefect.ScrapResponFlag = string.IsNullOrEmpty(productionDefect.ScrapResponFlag) ? "0" : productionDefect.ScrapResponFlag;
                        // Example: old defects with IDs 17 and 21 give a fallback of 21, so a
                        // submitted defect with ID 0 is passed on as 21, while one carrying 17
                        // keeps 17.
                        productionDefect.ProductionDefectID = productionDefect.ProductionDefectID == 0 ? productionDefectID : productionDefect.ProductionDefectID;

                        // CreateTime is rebuilt from the string form of the new row's value; when
                        // that value is null, the current local time is used.
                        productionDefect.CreateTime = newProductionDataEntity.CreateTime == null ? DateTime.Now : DateTime.Parse(newProductionDataEntity.CreateTime + "");
                        productionDefect.CheckTime = newProductionDataEntity.CheckTime;
                        // A null or empty result from AddDefect counts as success. Any text stops
                        // the save at this defect and is returned as the failure message.
                        errorMsg = AddDefect(oracleTrConn, productionDefect, sUserInfo);
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            resultEntity.Status = Constant.ServiceResultStatus.Failure;
                            resultEntity.Message = errorMsg;
                            return resultEntity;
                        }
                    }
                }
                #endregion

                //操作
                if (string.IsNullOrEmpty(errorMsg))
                {
                    // This is the one point where the copied row, the invalidations and the new
                    // defects become permanent.
                    oracleTrConn.Commit();
                }
                else
                {
                    oracleTrConn.Rollback();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the save, whether from the database, a parse or a null
                // procedure, undoes the whole transaction before being passed on.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                // Disconnect runs on every exit path, including the early returns.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Disconnect();
                }
            }
            // On success, Status and Message stay as the constructed ServiceResultEntity held
            // them. Failures reach the caller through the early returns or exceptions.
            return resultEntity;
        }

        /// <summary>
        /// 根据工序ID查询工序信息
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="procedureID">工序ID</param>
        /// <returns></returns>
        private static ProcedureEntity GetProcedureByID(IDBTransaction oracleTrConn, int procedureID)
        {
            // This default object is never returned: the method yields either the mapped first row
            // or null.
            ProcedureEntity procedure = new ProcedureEntity();

            string procedureName = "pro_pm_searchProcedurbyID";
            IDataParameter[] procedureParams;
            DataSet ds;
            try
            {
                // The stored procedure takes the ID as in_procedureID and returns its rows through
                // the out_result ref cursor, which ExecStoredProcedure hands back as a DataSet.
                procedureParams = new OracleParameter[]{
                    new OracleParameter("in_procedureID",OracleDbType.Int32,procedureID,ParameterDirection.Input),
                     new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output)
                };
                ds = oracleTrConn.ExecStoredProcedure(procedureName, procedureParams);
                // Only the first row is used; with no table or no row the result is null.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    procedure = DataConvert.DataRowConvertToObject<ProcedureEntity>(dr);
                    return procedure;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The exception is passed on unchanged, so the caller's catch performs the
                // rollback.
                throw ex;
            }
        }
        #endregion
    }
}
