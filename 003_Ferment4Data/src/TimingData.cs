/*
 * Reads and writes timing rows for one ferment at a time, always sorted by StartTime, plus add,
 * edit and delete by id.
 */
using System.Collections.Generic;
using System.Linq;

using Ferment4Data.Models;

namespace Ferment4Data
{
    public class TimingData : DataBase
    {
        /* 定时类型 */
        public const int TYPE_MAKE_FERMENT = 0;
        /* 获取列表 */
        public static List<TimingModel> GetList(int fermentId)
        {
            var db = GetDb();
            var list = db.Queryable<TimingModel>()
                .Where(t => t.FermentId == fermentId)
                .OrderBy(t => t.StartTime)
                .ToList();
            return list;
        }
        /* 根据时间查询 */
        public static List<TimingModel> GetByTime(int fermentId, int start)
        {
            var db = GetDb();
            // The comparison is strict: with start 100, a timer at 100 is left out and one at 101
            // is kept.
            var list = db.Queryable<TimingModel>()
                .Where(t => t.FermentId == fermentId)
                .Where(t => t.StartTime > start)
                .OrderBy(t => t.StartTime)
                .ToList();
            return list;
        }
        /* 添加*/
        public static int ToAdd(TimingModel data)
        {
            var db = GetDb();
            // Returns the new identity instead of writing it into data.Id.
            return db.Insertable<TimingModel>(data)
                .ExecuteReturnIdentity();
        }
        /* 修改*/
        public static void ToEdit(TimingModel data)
        {
            var db = GetDb();
            db.Updateable<TimingModel>(data)
                .ExecuteCommand();
        }
        /* 删除*/
        public static void ToDelete(int id)
        {
            var db = GetDb();
            db.Deleteable<TimingModel>()
                .Where(t => t.Id == id)
                .ExecuteCommand();
        }
    }
}
