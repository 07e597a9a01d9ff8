/*
 * Sets up the SQLite file ferment4.db in the application folder and hands out clients for it.
 * InitDatabase checks whether the file exists, builds the four tables from the model attributes,
 * seeds config defaults and sample ports and ferments on a first run, and then calls Upgrade on
 * every start. Upgrade keeps the DB_VERSION config row equal to VERSION_NO. Each GetDb call makes
 * a new client on the same connection string.
 */
using System;
using System.Linq;
using System.IO;

using Ferment4Data.Models;
using SqlSugar;

namespace Ferment4Data
{
    /* 数据版本管理类 */
    public class DataManager
    {
        // 当前版本号
        public const int VERSION_NO = 1;
        // 数据库文件名
        public static string Filename = AppDomain.CurrentDomain.BaseDirectory + "ferment4.db";

        // 连接字符串
        public static string ConnectString = "Data Source = " + Filename + "; Version=3;";

        /* 初始化数据库 */
        public static void InitDatabase()
        {
            // The file check has to come before the client and table creation below, since those
            // create the file; a missing file marks a first run that needs seed data.
            bool init = true;
            if (!File.Exists(Filename))
            {
                init = false;
            }

            // Attribute key mode lets the SugarColumn attributes on the models decide primary key
            // and identity columns when tables are built.
            var db = new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = ConnectString,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true,
                InitKeyType = InitKeyType.Attribute
            });

            // Builds tables for the four model classes from their attributes.
            db.CodeFirst.InitTables(new Type[] {
                typeof(ConfigModel),
                typeof(ComModel),
                typeof(FermentModel),
                typeof(TimingModel)
            });
            
            if (!init)
            {
                // Config defaults are inserted before the sample ports and ferments.
                ConfigData.Init();

                InitData();
            }
            // Runs for both new and existing files.
            Upgrade();
        }

        /* 升级 */
        public static void Upgrade()
        {
            // A missing version row is added with the current number; any other stored number is
            // overwritten with VERSION_NO, and no other data is changed. int.Parse throws if the
            // stored text is not a number.
            var one = GetDb()
                .Queryable<ConfigModel>()
                .Where(it => it.Key == ConfigData.DB_VERSION)
                .First();
            int no = VERSION_NO;
            if (one == null)
            {
                ConfigData.AddOne(ConfigData.DB_VERSION, no.ToString());
            }
            else
            {
                no = int.Parse(one.Value.ToString());
            }

            if (no != VERSION_NO)
            {
                ConfigData.UpdateValue(ConfigData.DB_VERSION, VERSION_NO.ToString());
            }
        }

        /* 初始化数据 */
        public static void InitData()
        {
            // Seeds four ports: one controller, two scales and one collector. ToAdd fills each Id,
            // and the ferments below need those ids.
            var s1 = new ComModel() { Com = "COM1", No = 1, Kind = ComData.KIND_CTRL };
            ComData.ToAdd(s1);
            var s2 = new ComModel() { Com = "COM2", No = 2, Kind = ComData.KIND_SCALE };
            ComData.ToAdd(s2);
            var s3 = new ComModel() { Com = "COM3", No = 3, Kind = ComData.KIND_SCALE };
            ComData.ToAdd(s3);
            var s4 = new ComModel() { Com = "COM4", No = 4, Kind = ComData.KIND_COLLECTOR };
            ComData.ToAdd(s4);

            // Both ferments share controller port s1 and collector s4 but use separate scales.
            // Their switch outputs on the shared controller do not overlap: 1 to 7 for the first
            // and 9 to 15 for the second.
            var f1 = FermentData.MakeOne();
            f1.No = 1;
            f1.CtrlId = s1.Id;
            f1.ScaleId = s2.Id;
            f1.CollectorId = s4.Id;
            f1.PhAddr = 1;
            f1.SwitchDict[FermentData.CODE_STIR] = 1;
            f1.SwitchDict[FermentData.CODE_OUT] = 2;
            f1.SwitchDict[FermentData.CODE_PUMP] = 3;
            f1.SwitchDict[FermentData.CODE_TRANSPORT] = 4;
            f1.SwitchDict[FermentData.CODE_REFLUX] = 5;
            f1.SwitchDict[FermentData.CODE_WATER] = 6;
            f1.SwitchDict[FermentData.CODE_HOT] = 7;
            // ToAdd writes SwitchDict and the option lists into their text columns before
            // inserting.
            FermentData.ToAdd(f1);

            var f2 = FermentData.MakeOne();
            f2.No = 2;
            f2.CtrlId = s1.Id;
            f2.ScaleId = s3.Id;
            f2.CollectorId = s4.Id;
            f2.PhAddr = 2;
            f2.SwitchDict[FermentData.CODE_STIR] = 9;
            f2.SwitchDict[FermentData.CODE_OUT] = 10;
            f2.SwitchDict[FermentData.CODE_PUMP] = 11;
            f2.SwitchDict[FermentData.CODE_TRANSPORT] = 12;
            f2.SwitchDict[FermentData.CODE_REFLUX] = 13;
            f2.SwitchDict[FermentData.CODE_WATER] = 14;
            f2.SwitchDict[FermentData.CODE_HOT] = 15;
            FermentData.ToAdd(f2);
        }

        /* 获取数据库对象 */
        public static SqlSugarClient GetDb()
        {
            // A new client on every call; IsAutoCloseConnection closes the connection after each
            // operation.
            var db = new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = ConnectString,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true
            });
            return db;
        }
    }
}
