/*
 * Reads and writes ArticleClass rows through Dapper.Contrib calls on the inherited _conn.
 * IsDeleted works as a soft-delete flag, and listing, Modify and Delete all respect it.
 */
using Dapper.Contrib.Extensions;
using Domain.DataEntiy;
using DomainShared;
using News.Models.ReqResp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace News.Models.Serv
{
    public class ArticleClassServ : BaseServ
    {
        #region 公共方法

        public List<ArticleClass> GetList()
        {
            // Loads every row, including deleted ones, then filters in memory.
            return _conn.GetAll<ArticleClass>().Where(x=>!x.IsDeleted).ToList();
        }

        public ArticleClass Get(long ID)
        {
            return _conn.Get<ArticleClass>(ID);
        }



        public bool Add(ArticleClass data, long userID)
        {
            data.IsDeleted = false;
            data.CreateTime = DateTime.Now;
            data.CreateUserID = userID;
            // Insert returns the new key, so a positive value means the row was stored.
            return _conn.Insert(data) > 0;
        }
        public bool Modify(ArticleClass data)
        {
            var mode = _conn.Get<ArticleClass>(data.Id);
            if (mode == null || mode.IsDeleted) throw new ApiException("数据不存在");

            // Only ClassName is copied onto the stored row, so creation fields and the delete flag
            // keep their saved values.
            mode.ClassName = data.ClassName;

            return _conn.Update(mode);
        }

        public bool Delete(long Id)
        {
            var mode = _conn.Get<ArticleClass>(Id);
            if (mode == null || mode.IsDeleted) throw new ApiException("数据不存在");
            mode.IsDeleted = true;
            return _conn.Update(mode);
        }
        #endregion
    }
}
