/*
 * Keeps application settings as key and text-value rows in the config table. Init seeds the
 * defaults on a new database, and AddOne adds a key only when it is missing. Read methods return
 * raw strings, and update methods store each value's ToString text. Updates match rows by Key, the
 * primary key, so they change only keys that already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ferment4Data.Models;

namespace Ferment4Data
{
    /// <summary>
    /// Each constant is the Key of one config row; its value is stored as text and converted back
    /// by whoever reads it.
    /// </summary>
    public class ConfigData : DataBase
    {
        /* 配置键值定义 */
        public const string DB_VERSION = "DB_VERSION";                  // 当前数据库版本
        public const string AUTO_MIX = "AUTO_MIX";                      // 自动混合转换时间间隔
        public const string AUTO_TRANSPORT = "AUTO_TRANSPORT";          // 是否自动转入风冷
        public const string AUTO_WATER = "AUTO_WATER";                  // 底部排水重量
        public const string STIR_AUTO_MINUTE = "STIR_AUTO_MINUTE";      // 自动搅拌时长，分钟
        public const string STIR_AUTO_GAP = "STIR_AUTO_GAP";            // 自动搅拌开始时间
        public const string REGISTER_INFO = "REGISTER_INFO";            // 注册码信息
        public const string REGISTER_KEY = "REGISTER_KEY";              // 注册码

        /*初始化表数据*/
        public static void Init()
        {
            // Inserts one row per key with default values, for example AUTO_WATER as "1000" and
            // STIR_AUTO_GAP as "120". DataManager.InitDatabase calls it when the database file did
            // not exist. Key is the primary key, so inserting again into a filled table clashes on
            // duplicate keys.
            var db = GetDb();
            var list = new List<ConfigModel>();
            // The version row starts at the current number, so Upgrade has nothing to change on a
            // new database.
            list.Add(new ConfigModel() { Key = DB_VERSION, Value = DataManager.VERSION_NO.ToString() });
            list.Add(new ConfigModel() { Key = AUTO_WATER, Value = 1000.ToString() });
            list.Add(new ConfigModel() { Key = AUTO_MIX, Value = 10.ToString() });
            // bool.ToString stores the text "True", not "true".
            list.Add(new ConfigModel() { Key = AUTO_TRANSPORT, Value = true.ToString() });
            list.Add(new ConfigModel() { Key = STIR_AUTO_MINUTE, Value = 2.ToString() });
            list.Add(new ConfigModel() { Key = STIR_AUTO_GAP, Value = 120.ToString() });
            list.Add(new ConfigModel() { Key = REGISTER_INFO, Value = "" });
            list.Add(new ConfigModel() { Key = REGISTER_KEY, Value = "" });

            db.Insertable(list)
                .ExecuteCommand();
        }
        /* 获取一个配置值 */
        public static string GetOne(string key)
        {
            // The key must exist: First gives null when no row matches, and reading Value from
            // null throws.
            var one = GetDb()
                .Queryable<ConfigModel>()
                .Where(it => it.Key == key)
                .First();
            return one.Value.ToString();
        }
        /* 新加配置值 */
        public static void AddOne(string key, string def)
        {
            var db = GetDb();
            // Inserts only when the key is absent, so a second call with a different default
            // leaves the stored value as it was.
            var one = db.Queryable<ConfigModel>()
                .Where(it => it.Key == key)
                .First();
            if (one == null)
            {
                db.Insertable(new ConfigModel() { Key = key, Value = def })
                    .ExecuteCommand();
            }
        }
        /* 获取所有数据 */
        public static Dictionary<string, object> GetAll()
        {
            // Values are the stored strings typed as object; callers convert them.
            var dict = GetDb()
                .Queryable<ConfigModel>()
                .ToDictionary(it => it.Key, it => it.Value);
            return dict;
        }
        /* 获取指定数据 */
        public static Dictionary<string, object> GetByKeys(List<string> keys)
        {
            // The keys.Contains filter becomes an IN condition; requested keys with no row are
            // simply missing from the result.
            var dict = GetDb()
                .Queryable<ConfigModel>()
                .Where(t => keys.Contains(t.Key))
                .ToDictionary(it => it.Key, it => it.Value);
            return dict;
        }
        /* 更新数据 */
        public static void UpdateValue(Dictionary<string, object> data)
        {
            // Each value is converted with ToString, so a null value throws here. A key with no
            // existing row is not inserted by this update.
            var list = new List<ConfigModel>();
            foreach (var one in data)
            {
                list.Add(new ConfigModel() { Key = one.Key, Value = one.Value.ToString() });
            }
            GetDb().Updateable(list)
                .ExecuteCommand();
        }
        /* 更新数据 */
        public static void UpdateValue(string key, object value)
        {
            // Same single-row update, e.g. value 30 is stored as "30".
            var data = new ConfigModel() { Key = key, Value = value.ToString() };
            GetDb().Updateable(data)
                .ExecuteCommand();
        }
    }
}
