/*
 * Backs the handheld (PDA) client's login, statistics, lookup, image and upgrade requests with
 * static methods on the shared partial class. Login hands off to the common DoLogin. It then
 * either maps the returned status to a message or fills the result with user, license and
 * upgrade-package details. The package size it reports comes from the same configured path that
 * AutoUpgrade later streams. SaveImg returns a path relative to the application base directory,
 * and GetImg accepts that path back. Each database method creates its own Oracle connection, opens
 * it, runs one SQL text or stored procedure, and closes it in finally if it is still open, so no
 * connection is shared between calls.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.IBOSS.PRD.Basics;
using Brisalin.IBOSS.PRD.Basics.BaseResources;
using Brisalin.IBOSS.PRD.Basics.Library;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.DataModels;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Brisalin.IBOSS.PRD.Service.DKIBOSSPRDLogic;
using Oracle.DataAccess.Client;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Drawing;
using System.Drawing.Imaging;
using Constant = Brisalin.IBOSS.PRD.Basics.BaseResources.Constant;

namespace Brisalin.IBOSS.PRD.Service.PDAModuleLogic
{
    public partial class PDAModuleLogic
    {

        #region 登录
        /// <summary>
        /// PAD登录
        /// </summary>
        /// <param name="requestEntity"></param>
        /// <returns></returns>
        public static PDALoginResult DoPDALogin(LoginRequestEntity requestEntity)
        {
            PDALoginResult pdaResult = new PDALoginResult();
            // LoginStatus from the shared login routine drives both branches below.
            // CurrentUserEntity and LicenseInfo are read only on the success path, so a failed
            // login never touches user fields.
            LoginResultEntity result = DKIBOSSPRDLogic.DKIBOSSPRDLogic.DoLogin(requestEntity, "2");
            pdaResult.Status = result.LoginStatus;
            if (pdaResult.Status != (int)LoginStatus.Sucess)
            {
                // Each listed failure status gets a fixed message, some taken from the Messages or
                // Constant resources. Any status not listed falls through to the generic failure
                // text in default, so a new status added to LoginStatus shows that text until a
                // case is added here.
                switch (pdaResult.Status)
                {
                    case (int)LoginStatus.Sucess:
                        pdaResult.Message = "登录成功";
                        break;
                    case (int)LoginStatus.AccountNotFound:
                        pdaResult.Message = "帐套不存在";
                        break;
                    case (int)LoginStatus.UserNotExsit:
                        pdaResult.Message = "该帐套不存在该用户";
                        break;
                    case (int)LoginStatus.UserPasswordError:
                        pdaResult.Message = "用户密码不正确";
                        break;
                    case (int)LoginStatus.MacIncorrect:
                        pdaResult.Message = "MAC地址错误";
                        break;
                    case (int)LoginStatus.TimeIncorrect:
                        pdaResult.Message = "登录时间错误";
                        break;
                    case (int)LoginStatus.UserIsShudDone:
                        pdaResult.Message = "用户停用";
                        break;
                    case (int)LoginStatus.UserIsLocked:
                        pdaResult.Message = "用户被锁死";
                        break;
                    case (int)LoginStatus.CannotLogin:
                        pdaResult.Message = "此用户不能在移动端登录";
                        break;
                    case (int)LoginStatus.NEED_UPDATE:
                        pdaResult.Message = "APP版本需要更新";
                        break;
                    case (int)LoginStatus.ERROR_SYSTEMDATE:
                        pdaResult.Message = Constant.PDA_RESULT_SYSTEMDATEERROR;
                        break;
                    case (int)LoginStatus.NOFIND_SERVER:
                        pdaResult.Message = "没有找到加服务器密锁";
                        break;
                    case (int)LoginStatus.NOTSAME_COMPANY_SERVER:
                        pdaResult.Message = "服务器加密锁不是示例公司的加密锁";
                        break;
                    case (int)LoginStatus.GET_CUSTOMER_CODE_FAIL:
                        pdaResult.Message = "读取服务器锁内客户编码内容失败";
                        break;
                    case (int)LoginStatus.SERVER_TYPE_INCORRECT:
                        pdaResult.Message = Messages.MSG_SYS_W011;
                        break;
                    case (int)LoginStatus.SERVER_USERCOUNT_INCORRECT:
                        pdaResult.Message = Messages.MSG_SYS_W012;
                        break;
                    case (int)LoginStatus.SERVER_VALIDITYEND_INCORRECT:
                        pdaResult.Message = Messages.MSG_SYS_W013;
                        break;
                    case (int)LoginStatus.SERVERKEY_NOT_LICENSE:
                        pdaResult.Message = "服务器加密锁的内容和license文件的内容不相符";
                        break;
                    case (int)LoginStatus.SERVER_HARDWAREID_INCORRECT:
                        pdaResult.Message = Messages.MSG_SYS_W015;
                        break;
                    case (int)LoginStatus.OPEN_CLIENT_SOFTDOG_FAIL:
                        pdaResult.Message = "打开客户端加密锁失败";
                        break;
                    case (int)LoginStatus.NOFIND_CLIENT_SOFTDOG:
                        pdaResult.Message = "没有找到客户端加密锁";
                        break;
                    case (int)LoginStatus.CLIENT_SOFTDOG_NOT_ACOEL:
                        pdaResult.Message = "客户端加密锁不是示例公司的加密锁";
                        break;
                    case (int)LoginStatus.READ_CLIENT_SOFTDOG_INFO_FAIL:
                        pdaResult.Message = "读取加密锁信息失败（硬件损坏、管理密码错误等）";
                        break;
                    case (int)LoginStatus.CLIENT_SOFTDOG_NOT_LICENSE:
                        pdaResult.Message = "加密锁的内容和license内容不一致";
                        break;
                    default:
                        pdaResult.Message = "登录失败";
                        break;
                }
            }
            else
            {
                // On success the client receives the session key and identity fields it needs for
                // later calls. Server-side settings are then added from the Config_File INI file.
                pdaResult.SessionKey = result.CurrentUserEntity.SessionKey;
                pdaResult.AccountID = result.CurrentUserEntity.AccountID;
                pdaResult.UserID = result.CurrentUserEntity.UserID;
                pdaResult.UserName = result.CurrentUserEntity.UserName;
                // The flag goes to the client as its string form rather than as a boolean.
                pdaResult.IsGroutingWorker = result.CurrentUserEntity.IsGroutingWorker.ToString();
                // ServerName is read from the WCFSetting section on every login, so an edit to the
                // INI file shows up at the next login.
                pdaResult.ServerName = INIUtility.Instance(INIUtility.IniFile.Config_File).ReadIniData("WCFSetting", "ServerName");
                // When LicenseInfo is null, ValidityEnd is left unset. When it is present, the
                // first row of its Info table is read, so that table must hold at least one row or
                // the indexer throws.
                if (result.LicenseInfo != null)
                {
                    DateTime date = Convert.ToDateTime(result.LicenseInfo.Tables["Info"].Rows[0]["ValidityEnd"]);
                    // Only year-month-day is sent, so any time of day stored in ValidityEnd is
                    // dropped.
                    pdaResult.ValidityEnd = date.ToString("yyyy-MM-dd");
                }
                // AppVersion is the Android version string from the VersionSetting section. The
                // client can compare it with its own build to decide whether to upgrade.
                pdaResult.AppVersion = INIUtility.Instance(INIUtility.IniFile.Config_File).ReadIniData("VersionSetting", "AndroidVersion");
                // This is the same INI key that AutoUpgrade reads, so the size reported here
                // matches the file AutoUpgrade streams. The configured value is appended to the
                // base directory with no separator added, so it must be written to fit that
                // concatenation.
                String path = INIUtility.Instance(INIUtility.IniFile.Config_File).ReadIniData("PathSetting", "UpgradeAPKPath");
                path = AppDomain.CurrentDomain.BaseDirectory + path;
                if (File.Exists(path))
                {
                    // The package is opened only to read its length and is closed straight away.
                    FileStream reader = File.OpenRead(path);
                    pdaResult.ApkSize = reader.Length;
                    reader.Close();
                }
                else
                {
                    // -1 tells the client that no upgrade package is present on the server.
                    pdaResult.ApkSize = -1;
                }
            }
            return pdaResult;
        }
        #endregion

        #region 生产线数据获取
        /// <summary>
        /// 获取生产线的菜单
        /// </summary>
        /// <param name="sUserInfo">登陆用户信息</param>
        /// <returns>输出结果</returns>
        public static DataTable GetProductionLineMenu(SUserInfo sUserInfo)
        {
            // The connection is created outside try. If creation fails there is nothing for
            // finally to close.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                conn.Open();

                // The procedure takes the logged-in user's ID and returns the menu through a ref
                // cursor. The menu is read from the first table of the returned DataSet.
                OracleParameter[] sqlParameter = 
                    {
                        new OracleParameter("in_userID", OracleDbType.Int32, sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output)
                    };
                DataSet result = conn.ExecStoredProcedure("PRO_PDA_GetProductionLineMenu", sqlParameter);
                if (result != null && result.Tables.Count > 0)
                {
                    return result.Tables[0];
                }
                // Null is returned when there is no DataSet or no table, so callers must check for
                // null rather than for an empty table.
                return null;
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                // Close is called only on an open connection, so a failure in Open does not lead
                // to a second failure inside finally.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 统计修复领取条码
        /// <summary>
        /// 统计修复领取条码
        /// </summary>
        /// <param name="procedureID">工序ID</param>
        /// <param name="sUserInfo">登陆用户信息</param>
        /// <returns>输出结果</returns>
        public static DataSet StatisticsCollectBarcode(Int32 procedureID, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                conn.Open();

                // ROLLUP(UserCode, GoodsCode) adds a per-user row whose GoodsCode becomes '小计' and
                // a grand-total row whose UserCode becomes '合计'. The outer decodes then blank
                // UserCode to '-' on both kinds and relabel the grand total's GoodsCode to '合计'.
                // Example: user U1 with goods G1 counted 3 and G2 counted 2 yields (U1,G1,3),
                // (U1,G2,2), (-,小计,5), (-,合计,5). Only rows with valueflag 1 whose AccountDate
                // equals trunc(sysdate) are counted, so the day boundary is the database server's
                // date, not the device's.
                String sql = @" select 
                          decode(GoodsCode,'小计','-',UserCode) as UserCode,
  
                          decode(UserCode,'合计','合计',GoodsCode) as GoodsCode,
                        count
                        from
                        (

                        select 
                                 
                                                          decode(tp_pm_productiondata.GoodsCode,'合计','-',tp_pm_productiondata.UserCode) as UserCode,
                                                          tp_pm_productiondata.GoodsCode,
                               
                                                          tp_pm_productiondata.count
                                                          from (               
                                                          select 
                                  
                                  
                                                            decode(grouping(UserCode),1,'合计',UserCode) UserCode,
                                                            decode(grouping(GoodsCode),1,'小计',GoodsCode) GoodsCode,

                                                             count(tp_pm_productiondata.goodsid) count
                                                           from 
                                                           tp_pm_productiondata
                                                          where 
                                                           tp_pm_productiondata.procedureid=:procedureID 
                                                           and tp_pm_productiondata.createUserID=:createUserID
                                                           and tp_pm_productiondata.AccountDate = trunc(sysdate)
                                                           and tp_pm_productiondata.valueflag=1
                                                           group by rollup(UserCode,GoodsCode) 
     
                                                            ) tp_pm_productiondata
  
                                                             )
                                         
                                                         ";


                // The procedure ID and the logged-in user's ID restrict the counts to rows this
                // user created for that procedure.
                OracleParameter[] sqlParameter = 
                    {
                        new OracleParameter(":procedureID", OracleDbType.Int32, procedureID, ParameterDirection.Input),
                       new OracleParameter(":createUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                    };

                DataSet result = conn.GetSqlResultToDs(sql, sqlParameter);
                return result;
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 统计窑车
        /// <summary>
        /// 统计窑车
        /// </summary>
        /// <param name="procedureID">工序ID</param>
        /// <param name="sUserInfo">登陆用户信息</param>
        /// <returns>输出结果</returns>
        public static DataSet StatisticsKilnCar(Int32 procedureID, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            // The procedure name is held in a local so the call below stays short.
            String procedure = "PRO_PM_StatisticsKilnCar";

            try
            {
                // The parameters are built before Open, and Open sits inside try, so a connection
                // failure still reaches finally. The ref cursor output carries the statistics
                // rows.
                OracleParameter[] sqlParameter = 
                    {
                        new OracleParameter("in_procedureid", OracleDbType.Int32, procedureID, ParameterDirection.Input),
                        new OracleParameter("in_userid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input) ,
                        new OracleParameter("rs_result",  OracleDbType.RefCursor, ParameterDirection.Output)
                    };
                conn.Open();
                // The whole DataSet is returned as the procedure produced it, with no checks on
                // tables or rows, so callers handle empty results.
                DataSet result = conn.ExecStoredProcedure(procedure, sqlParameter);
                return result;
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 统计产品跟踪
        /// <summary>
        /// 统计产品跟踪
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <param name="sUserInfo">登陆用户信息</param>
        /// <returns>输出结果</returns>
        public static ProductionDataEntity StatisticsProductTrack(string barcode, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            // The procedure returns scalar facts about one barcode through output parameters, plus
            // its procedure history through a cursor.
            String procedure = "PRO_PM_StatisticsProductTrack";

            try
            {
                // The position of each parameter matters because values are read back by index
                // below: 0 is the input barcode, and 2 to 6 are the five scalar outputs, each
                // sized to 100 characters. The account ID limits the lookup to the logged-in
                // user's account.
                OracleParameter[] sqlParameter = 
                    {
                        new OracleParameter("in_barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                        new OracleParameter("in_accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input) ,
                        new OracleParameter("out_goodsCode",OracleDbType.Varchar2,100,null,ParameterDirection.Output),
                        new OracleParameter("out_groutingUserCode",OracleDbType.Varchar2,100,null,ParameterDirection.Output),
                        new OracleParameter("out_mouldCode",OracleDbType.Varchar2,100,null,ParameterDirection.Output),
                        new OracleParameter("out_groutingNum",OracleDbType.Varchar2,100,null,ParameterDirection.Output),
                        new OracleParameter("out_goodsEnding",OracleDbType.Varchar2,100,null,ParameterDirection.Output),
                        new OracleParameter("rs_result",  OracleDbType.RefCursor, ParameterDirection.Output)
                    };
                conn.Open();
                DataSet result = conn.ExecStoredProcedure(procedure, sqlParameter);
                ProductionDataEntity data = new ProductionDataEntity();

                // Barcode echoes the input value that was passed in, not a value read from the
                // database.
                data.Barcode = sqlParameter[0].Value != null ? sqlParameter[0].Value.ToString() : "";
                data.GoodsCode = sqlParameter[2].Value != null ? sqlParameter[2].Value.ToString() : "";
                data.GroutingUserCode = sqlParameter[3].Value != null ? sqlParameter[3].Value.ToString() : "";
                data.MouldCode = sqlParameter[4].Value != null ? sqlParameter[4].Value.ToString() : "";
                String num = (sqlParameter[5].Value != null ? sqlParameter[5].Value.ToString():"");
                // Empty text or the literal text "null" becomes 0. For example "" gives 0, "null"
                // gives 0 and "12" gives 12. Any other non-numeric text makes Convert.ToInt32
                // throw, and that exception goes to the catch below.
                data.GroutingNum = Convert.ToInt32(((num == "" || num=="null") ? "0": num));
                data.GoodsEnding = sqlParameter[6].Value != null ? sqlParameter[6].Value.ToString() : "";
                // Only the first table is read. Each row becomes one procedure entry carrying the
                // procedure name, the production and creating user codes, and the creation time.
                // When there are no rows, ProcedureDataList is not assigned and keeps the entity's
                // default.
                if (result != null && result.Tables[0].Rows.Count > 0)
                {
                    List<ProductionProcedureListEntity> dataList = new List<ProductionProcedureListEntity>();
                    for (int i = 0; i < result.Tables[0].Rows.Count; i++)
                    {
                        ProductionProcedureListEntity dataItem = new ProductionProcedureListEntity();
                        dataItem.ProcedureName = result.Tables[0].Rows[i]["ProcedureName"].ToString();
                        dataItem.ProductionUserCode = result.Tables[0].Rows[i]["ProductionUserCode"].ToString();
                        // The creating user's code is stored in Usercode, separate from
                        // ProductionUserCode.
                        dataItem.Usercode = result.Tables[0].Rows[i]["CreateUserCode"].ToString();
                        // Createtime goes through its string form, so the cell must parse as a
                        // date under the server's current culture. A DBNull cell becomes an empty
                        // string, and Convert.ToDateTime throws on it.
                        dataItem.Createtime =Convert.ToDateTime (result.Tables[0].Rows[i]["Createtime"].ToString());
                        dataList.Add(dataItem);
                    }
                    data.ProcedureDataList = dataList;
                }
                return data;
            }
            catch (Exception error)
            {
                // The barcode is attached to the exception's HelpLink before rethrowing, so
                // whoever logs the error can see which barcode failed.
                error.HelpLink = "barcode:" + barcode;
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 保存APP图片
        /// <summary>
        /// 保存APP图片
        /// </summary>
        /// <param name="imageStream">APP图片</param>
        /// <returns>服务器保存路径</returns>
        public static String SaveImg(Stream imageStream)
        {
            try
            {

                // The temp folder under the base directory is created on demand. CreateDirectory
                // also creates any missing parent folders.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + Constant.SYSTEM_TEMP_PATH))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + Constant.SYSTEM_TEMP_PATH);
                }

                // A new GUID per upload keeps file names distinct, so concurrent saves never
                // overwrite each other. The returned url leaves out the base directory, and GetImg
                // adds it back.
                String url = Constant.SYSTEM_TEMP_PATH + "/" + Guid.NewGuid().ToString() + Constant.SYSTEM_IMAGE_FORMAT;
                using Image img = Image.FromStream(imageStream);
                // The file is written under the base directory plus the relative url. That same
                // url is returned so the client can later fetch the image through GetImg.
                img.Save(AppDomain.CurrentDomain.BaseDirectory + url);
                return url;
            }

            catch (Exception error)
            {
                // Any failure is rethrown, including undecodable image data or a folder that
                // cannot be written. No partial path is returned.
                throw error;
            }
        }
        #endregion

        #region 读取图片
        /// <summary>
        /// 读取图片
        /// </summary>
        /// <param name="path">服务器存放路径</param>
        /// <returns>返回图片流</returns>
        public static Stream GetImg(string path)
        {
            using Image img = Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + path);
            // The image is re-encoded as JPEG into memory, so the returned stream does not hold
            // the file open and the stored format does not matter to the caller. The image is
            // disposed at method end, and the memory stream is left for the caller.
            MemoryStream bStream = new MemoryStream();
            img.Save(bStream, ImageFormat.Jpeg);
            // Rewinding to the start lets the caller read from the first byte. Without it the
            // reader would start at the end and see no data.
            bStream.Position = 0;
            return bStream;

        }
        #endregion

        #region 自动升级
        /// <summary>
        /// 自动升级
        /// </summary>
        /// <returns></returns>
        public static Stream AutoUpgrade()
        {
            try
            {
                // The relative package path comes from the same INI key that DoPDALogin uses to
                // report ApkSize.
                String path = INIUtility.Instance(INIUtility.IniFile.Config_File).ReadIniData("PathSetting", "UpgradeAPKPath");
                path = AppDomain.CurrentDomain.BaseDirectory + path;
                // FileShare.Read lets several clients download the package at the same time. The
                // stream is returned open, so whoever consumes it owns it and must dispose it. A
                // missing file throws and is rethrown by the catch.
                FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                return stream;
            }
            catch (Exception error)
            {
                throw error;
            }
        }
        #endregion

        #region 根据条码提取注浆机产量信息
        /// <summary>
        /// 根据条码提取注浆机产量信息
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public static DataSet GetGroutingProducttByBarCode(String barcode)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                conn.Open();

                // Returns one row for each grouting detail record carrying the barcode: the
                // grouting user, the count and the mould code. Two scalar subqueries add
                // ispublicbody from the in-production table and from its trash table. Each is null
                // when the barcode is absent from that table, and Oracle raises an error if either
                // finds more than one row.
                String sql = @"select 
                                    TP_PM_GroutingDailyDetail.UserCode as GroutingUserCode,
                                    TP_PM_GroutingDailyDetail.GroutingCount as GroutingNum,
                                    TP_PM_GroutingDailyDetail.GroutingMouldCode as MouldCode,
                                    (select tp_pm_inproduction.ispublicbody from 
                                     tp_pm_inproduction where tp_pm_inproduction.BarCode=:barcode) as ispublicbody,
                                     (select tp_pm_inproductiontrash.ispublicbody from 
                                     tp_pm_inproductiontrash where tp_pm_inproductiontrash.BarCode=:barcode) as ispublicbodyTrach,
                                    TP_PM_GroutingDailyDetail.Groutingdate
                                    from TP_PM_GroutingDailyDetail
                                    where TP_PM_GroutingDailyDetail.BarCode=:barcode";


                OracleParameter[] sqlParameter = 
                    {
                       new OracleParameter(":barcode", barcode),
                    };

                DataSet result = conn.GetSqlResultToDs(sql, sqlParameter);
                return result;
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 通过UserID获取角色

        /// <summary>
        /// 通过UserID获取角色
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="sUserInfo">登陆用户信息</param>
        /// <returns></returns>
        public static DataSet GetAllJobsByUserID(Int32 UserID, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                conn.Open();

                // The WHERE condition on TP_MST_Jobs.Accountid drops user-job links that have no
                // matching job row. The left join therefore returns only jobs of the logged-in
                // account, sorted by JobsCode, with JobsID exposed under the column name Jobs.
                String sql = @"select 
                                    TP_MST_UserJobs.Userid,
                                    TP_MST_Jobs.JobsID as Jobs,
                                    TP_MST_Jobs.JobsName,
                                    TP_MST_Jobs.JobsCode
                                    from TP_MST_UserJobs
                                    left join TP_MST_Jobs
                                    on TP_MST_UserJobs.JobsID=TP_MST_Jobs.JobsID
                                    where TP_MST_UserJobs.Userid=:UserId and TP_MST_Jobs.Accountid=:Accountid
                                    order by TP_MST_Jobs.JobsCode
                                    ";
                OracleParameter[] sqlParameter = 
                    {
                       new OracleParameter(":Accountid", sUserInfo.AccountID),
                        new OracleParameter(":UserId", UserID)
                    };

                DataSet result = conn.GetSqlResultToDs(sql, sqlParameter);
                return result;
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

        }

        #endregion

        #region 根据机台类型获取员工信息

        /// <summary>
        /// 根据机台类型获取员工信息
        /// </summary>
        /// <param name="jobs">工种ID</param>
        /// <param name="sUserInfo">登陆用户信息</param>
        /// <returns></returns>
        public static DataSet GetDutyStaffByUserID(Int32 jobs, SUserInfo sUserInfo)
        {

            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                conn.Open();

                // Finds staff linked to the given job ID through TP_MST_UserStaff. The StaffStatus
                // condition in WHERE removes links whose staff row is missing and keeps only
                // status values 1 and 2. SJobsID here is the job on the link, not the staff
                // member's own job.
                String sql = @"select 
                             TP_HR_Staff.StaffID,TP_HR_Staff.StaffCode,TP_HR_Staff.StaffName,TP_HR_Staff.StaffStatus,TP_MST_UserStaff.UJobsID as SJobsID
                            from  TP_MST_UserStaff
                            left join TP_HR_Staff
                            on TP_MST_UserStaff.Staffid=TP_HR_Staff.Staffid
                            where TP_MST_UserStaff.Ujobsid=:jobs  and TP_HR_Staff.StaffStatus in (1,2)
                            order by TP_HR_Staff.StaffCode
                                    ";
                OracleParameter[] sqlParameter = 
                    {
                        new OracleParameter(":jobs", OracleDbType.Int32, jobs, ParameterDirection.Input)
                    };

                DataSet result = conn.GetSqlResultToDs(sql, sqlParameter);
                return result;
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

        }
        #endregion

        #region 根据UserID获取用户具有角色的职员


        /// <summary>
        /// 根据UserID获取用户具有角色的职员
        /// </summary>
        /// <param name="userid">用户ID</param>
        /// <param name="sUserInfo">登陆用户信息</param>
        /// <returns></returns>
        public static DataSet GetMissedStaffByUserID(Int32 userid, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                conn.Open();

                // No status filter is applied, and the left join keeps links that have no staff
                // row, with null staff columns. UJobsID is the job on the link and SJobsID is the
                // staff member's own Jobs value, so callers can compare the two.
                String sql = @"select 
                             TP_HR_Staff.StaffID,TP_HR_Staff.StaffCode,TP_HR_Staff.StaffName,TP_HR_Staff.StaffStatus,TP_MST_UserStaff.UJobsID as UJobsID,TP_HR_Staff.Jobs as SJobsID
                            from  TP_MST_UserStaff
                            left join TP_HR_Staff
                            on TP_MST_UserStaff.Staffid=TP_HR_Staff.Staffid
                            where TP_MST_UserStaff.Userid=:userid
                                    ";
                OracleParameter[] sqlParameter = 
                    {
                       new OracleParameter(":userid",OracleDbType.Int32,userid, ParameterDirection.Input)
                    };

                DataSet result = conn.GetSqlResultToDs(sql, sqlParameter);
                return result;
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        #endregion

        #region 搜索产品

        /// <summary>
        /// Runs PRO_MST_SerachGoods scoped to the logged-in account, with optional filters taken
        /// from goodsEntity. There are two ref cursor outputs, so the DataSet can carry two tables.
        /// </summary>
        public static DataSet SerachGoods(SUserInfo sUserInfo, GoodsEntity goodsEntity)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                conn.Open();


                OracleParameter[] sqlParameter = 
                    {
                        new OracleParameter("account",OracleDbType.Int32,sUserInfo.AccountID, ParameterDirection.Input) ,
                        new OracleParameter("goodsID",OracleDbType.Int32,goodsEntity.GoodsID, ParameterDirection.Input) ,
                        new OracleParameter("goodsCode",OracleDbType.NVarchar2,goodsEntity.GoodsCode, ParameterDirection.Input),
                        new OracleParameter("goodsName",OracleDbType.NVarchar2,goodsEntity.GoodsName, ParameterDirection.Input),
                        new OracleParameter("goodsSpecification",OracleDbType.NVarchar2,goodsEntity.GoodsSpecification, ParameterDirection.Input),
                        new OracleParameter("goodsModel",OracleDbType.NVarchar2,goodsEntity.GoodsModel, ParameterDirection.Input),
                        new OracleParameter("goodsTypeCode",OracleDbType.NVarchar2,goodsEntity.GoodsTypeCode, ParameterDirection.Input),
                        new OracleParameter("glazeTypeID",OracleDbType.Int32,goodsEntity.GlazeTypeID, ParameterDirection.Input),
                        new OracleParameter("ceaseFlag",OracleDbType.NVarchar2,goodsEntity.CeaseFlag, ParameterDirection.Input),
                        new OracleParameter("remarks",OracleDbType.NVarchar2,goodsEntity.Remarks, ParameterDirection.Input),
                         new OracleParameter("valueFlag",OracleDbType.NVarchar2,goodsEntity.ValueFlag, ParameterDirection.Input),
                       
                        new OracleParameter("rs_result",  OracleDbType.RefCursor, ParameterDirection.Output),
                        new OracleParameter("rs_result_img",  OracleDbType.RefCursor, ParameterDirection.Output)
                    };
                // Any parameter whose value prints as empty is sent as SQL NULL, which covers null
                // and "" strings as well as the output cursors. Numbers are never empty, so a
                // GoodsID of 0 becomes "0" and is still passed as 0.
                foreach (OracleParameter parameter in sqlParameter)
                {
                    if (parameter.Value + "" == "")
                    {
                        parameter.Value = System.DBNull.Value;
                    }
                }

                DataSet result = conn.ExecStoredProcedure("PRO_MST_SerachGoods", sqlParameter);


                return result;


            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 搜索用户

        /// <summary>
        /// Runs PRO_MST_SearchUser with the logged-in account and user ID plus the search fields
        /// from requestEntity, and returns the procedure's DataSet unchanged.
        /// </summary>
        public static DataSet SearchUserData(SUserEntity requestEntity, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

            try
            {
                conn.Open();


                // Except for the cursor, each parameter's Oracle type is inferred from its .NET
                // value. The array order is the order in which parameters reach
                // ExecStoredProcedure.
                OracleParameter[] sqlParameter = 
                    {
                        new OracleParameter("in_accountID",sUserInfo.AccountID) ,
                        new OracleParameter("in_userID",sUserInfo.UserID) ,
                        new OracleParameter("in_userCode",requestEntity.UserCode),
                        new OracleParameter("in_userName",requestEntity.UserName),
                        new OracleParameter("in_organizationID",requestEntity.OrganizationID),
                        new OracleParameter("in_remarks",requestEntity.Remarks),
                        new OracleParameter("in_limitMAC",requestEntity.LimitMAC),
                        new OracleParameter("in_isWorker",requestEntity.IsWorker),
                         new OracleParameter("rs_result",  OracleDbType.RefCursor),
                          new OracleParameter("in_ValueFlag",requestEntity.IsValueFlag),
                           new OracleParameter("in_IsLocked",requestEntity.IsLocked),
                         

                    };
                // Index 8 is rs_result, created without a direction, so it is switched to Output
                // here. Adding or removing a parameter before it means updating this index.
                sqlParameter[8].Direction = ParameterDirection.Output;

                DataSet result = conn.ExecStoredProcedure("PRO_MST_SearchUser", sqlParameter);


                return result;


            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion
    }
}
