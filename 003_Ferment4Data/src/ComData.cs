/*
 * Reads and writes communication port rows in the com table through a client from DataBase.GetDb.
 * Each port has a number and a kind taken from the constants below. Ferment rows refer to ports by
 * Id, so callers check CanDel before ToDelete, which deletes without looking at those references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ferment4Data.Models;

namespace Ferment4Data
{
    /// <summary>
    /// The KIND constants are the values stored in ComModel.Kind and used by GetList as its filter.
    /// </summary>
    public class ComData : DataBase
    {
        /* 控制口类型 */
        public const int KIND_CTRL = 0;           // 控制器 
        public const int KIND_SCALE = 1;          // 称重
        public const int KIND_COLLECTOR = 2;      // 采集器

        /* 获取列表 */
        public static List<ComModel> GetList(int kind = -1)
        {
            // A negative kind, including the default -1, returns every port; zero or more keeps
            // only that kind. Both branches sort by port number.
            var db = GetDb();
            List<ComModel> list;
            if (kind > -1)
            {
                list = db.Queryable<ComModel>()
                    .Where(s => s.Kind == kind)
                    .OrderBy("No")
                    .ToList();
            }
            else
            {
                list = db.Queryable<ComModel>()
                    .OrderBy("No")
                    .ToList();
            }
            return list;
        }
        /* 判断编号是否存在 */
        public static bool IsNoExist(int id, int no)
        {
            // The row with this id is left out of the count, so a port being edited that keeps its
            // own number is not reported as a clash.
            var cnt = GetDb().Queryable<ComModel>()
                .Where(t => t.Id != id)
                .Where(t => t.No == no)
                .Count();
            return cnt > 0;
        }
        /* 添加*/
        public static void ToAdd(ComModel data)
        {
            var db = GetDb();
            // The generated identity is written back into data.Id; DataManager.InitData reads it
            // to link the new ferments to their ports.
            data.Id = db.Insertable<ComModel>(data)
                .ExecuteReturnIdentity();
        }
        /* 修改*/
        public static void ToEdit(ComModel data)
        {
            var db = GetDb();
            db.Updateable<ComModel>(data)
                .ExecuteCommand();
        }
        /* 删除*/
        public static void ToDelete(int id)
        {
            var db = GetDb();
            db.Deleteable<ComModel>()
                .Where(t => t.Id == id)
                .ExecuteCommand();
        }

        /* 是否可以删除 */
        public static bool CanDel(int id)
        {
            var db = GetDb();
            // Returns false while any ferment uses this port id as its controller, scale or
            // collector port.
            return db.Queryable<FermentModel>()
                .Where(t => t.CtrlId == id || t.ScaleId == id || t.CollectorId == id)
                .Count() == 0;
        }
    }
}
