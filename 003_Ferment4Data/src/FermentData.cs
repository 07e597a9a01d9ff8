/*
 * Manages ferment rows, whose switch map and three action sequences live in memory as a dictionary
 * and lists but are stored as JSON text columns. Writes call ObjToStr to refresh the JSON before
 * insert or update, and reads call StrToObj to rebuild the objects. MakeOne supplies an unsaved
 * ferment with defaults, which DataManager.InitData fills in and stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ferment4Data.Models;
using Newtonsoft.Json;

namespace Ferment4Data
{
    /// <summary>
    /// These codes are the keys of SwitchDict and the Code values in the option lists.
    /// </summary>
    public class FermentData : DataBase
    {
        /* 开关编号 */
        public const string CODE_WATER = "WATER";
        public const string CODE_OUT = "OUT";
        public const string CODE_REFLUX = "REFLUX";
        public const string CODE_PUMP = "PUMP";
        public const string CODE_TRANSPORT = "TRANSPORT";
        public const string CODE_STIR = "STIR";
        public const string CODE_HOT = "HOT";



        /* 开关动作 */
        public const int OPTION_START = 0;      //开启
        /// <summary>
        /// Opt.Option holds these values; an Opt built without setting Option is 0, which is
        /// OPTION_START.
        /// </summary>
        public const int OPTION_STOP = 1;       //关闭

        /* 初始化对象 */
        public static FermentModel MakeOne()
        {
            // Every switch code starts mapped to output 0. The water list turns WATER on, waits 5
            // seconds, turns it off and waits 5 more. The reflux and transport lists open OUT,
            // then their own valve with a 10 second wait, start PUMP, then stop PUMP and OUT and
            // close the valve with another 10 second wait.
            var data = new FermentModel()
            {
                Bottom = 10,
                Volume = 1000,
                HotLevel = 300,
                AutoHot = 1,
                HotLow = 25,
                HotHigh = 26,
                SwitchDict = new Dictionary<string, int> {
                    {CODE_STIR, 0 },
                    {CODE_OUT, 0 },
                    {CODE_PUMP, 0 },
                    {CODE_TRANSPORT, 0 },
                    {CODE_REFLUX, 0 },
                    {CODE_WATER, 0 },
                    {CODE_HOT, 0 }
                },
                WaterOptList = new List<FermentModel.Opt>()
                {
                    new FermentModel.Opt() { Code = CODE_WATER, Delay = 5 },
                    new FermentModel.Opt() { Code = CODE_WATER, Delay = 5, Option= OPTION_STOP}
                },
                RefluxOptList = new List<FermentModel.Opt>()
                {
                    new FermentModel.Opt() { Code = CODE_OUT, Delay = 0 },
                    new FermentModel.Opt() { Code = CODE_REFLUX, Delay = 10 },
                    new FermentModel.Opt() { Code = CODE_PUMP, Delay = 0 },
                    new FermentModel.Opt() { Code = CODE_PUMP, Delay = 0, Option= OPTION_STOP },
                    new FermentModel.Opt() { Code = CODE_OUT, Delay = 0, Option= OPTION_STOP },
                    new FermentModel.Opt() { Code = CODE_REFLUX, Delay = 10, Option= OPTION_STOP }
                },
                TransportOptList = new List<FermentModel.Opt>()
                {
                    new FermentModel.Opt() { Code = CODE_OUT, Delay = 0 },
                    new FermentModel.Opt() { Code = CODE_TRANSPORT, Delay = 10 },
                    new FermentModel.Opt() { Code = CODE_PUMP, Delay = 0 },
                    new FermentModel.Opt() { Code = CODE_PUMP, Delay = 0, Option= OPTION_STOP },
                    new FermentModel.Opt() { Code = CODE_OUT, Delay = 0, Option= OPTION_STOP },
                    new FermentModel.Opt() { Code = CODE_TRANSPORT, Delay = 10, Option= OPTION_STOP }
                },
            };
            return data;
        }

        /* 获取列表 */
        public static List<FermentModel> GetList()
        {
            // The JSON columns of each row are rebuilt into SwitchDict and the lists before the
            // list is returned.
            var db = GetDb();
            var list = db.Queryable<FermentModel>()
                .OrderBy(t => t.No)
                .ToList();
            foreach (var one in list)
            {
                StrToObj(one);
            }
            return list;
        }
        /* 获取单个对象 */
        public static FermentModel GetOne(int id)
        {
            var db = GetDb();
            // The id must exist: with no row First gives null, and StrToObj then throws.
            var one = db.Queryable<FermentModel>()
                .Where(t => t.Id == id)
                .First();
            StrToObj(one);

            return one;
        }
        /* 判断编号是否存在 */
        public static bool IsNoExist(int id, int no)
        {
            // The row with this id is excluded, so a ferment keeps its own number when edited.
            var cnt = GetDb().Queryable<FermentModel>()
                .Where(t => t.Id != id)
                .Where(t => t.No == no)
                .Count();
            return cnt > 0;
        }
        /* 添加*/
        public static void ToAdd(FermentModel data)
        {
            var db = GetDb();
            // Must run before the insert, because the dictionary and lists are ignored columns and
            // only their JSON copies are stored. The new identity goes back into data.Id.
            ObjToStr(data);
            data.Id = db.Insertable<FermentModel>(data)
                .ExecuteReturnIdentity();
        }
        /* 修改*/
        public static void ToEdit(FermentModel data)
        {
            var db = GetDb();
            // The text columns are rebuilt from the lists, so changes made only to the JSON
            // strings are replaced.
            ObjToStr(data);
            db.Updateable<FermentModel>(data)
                .ExecuteCommand();
        }
        /* 删除*/
        public static void ToDelete(int id)
        {
            var db = GetDb();
            db.Deleteable<FermentModel>()
                .Where(t => t.Id == id)
                .ExecuteCommand();
        }

        /* 是否可以删除 */
        public static bool CanDel(int id)
        {
            // Allows every deletion; ToDelete removes only the ferment row and leaves timing rows
            // for it in place.
            return true;
        }

        /* 对象转字符串 */
        public static void ObjToStr(FermentModel data)
        {
            // A null dictionary or list is stored as the JSON text null.
            data.Switchs = JsonConvert.SerializeObject(data.SwitchDict);
            data.RefluxOpt = JsonConvert.SerializeObject(data.RefluxOptList);
            data.WaterOpt = JsonConvert.SerializeObject(data.WaterOptList);
            data.TransportOpt = JsonConvert.SerializeObject(data.TransportOptList);
        }
        /* 字符串转对象 */
        public static void StrToObj(FermentModel data)
        {
            // Each text column must hold JSON of the matching shape: an object of string to int
            // for Switchs and arrays of Opt for the three option columns.
            data.SwitchDict = JsonConvert.DeserializeObject<Dictionary<string, int>>(data.Switchs);
            data.WaterOptList = JsonConvert.DeserializeObject<List<FermentModel.Opt>>(data.WaterOpt);
            data.TransportOptList = JsonConvert.DeserializeObject<List<FermentModel.Opt>>(data.TransportOpt);
            data.RefluxOptList = JsonConvert.DeserializeObject<List<FermentModel.Opt>>(data.RefluxOpt);
        }
    }
}
