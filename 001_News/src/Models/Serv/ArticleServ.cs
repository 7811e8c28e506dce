/*
 * Handles Article rows the same way ArticleClassServ handles classes, through Dapper.Contrib calls
 * on the inherited _conn. Add stamps the creation fields, Modify overwrites the editable fields on
 * the stored row, and Delete only sets IsDeleted.
 */
using Dapper.Contrib.Extensions;
using Domain.DataEntiy;
using DomainShared;
using News.Models.ReqResp;
using System;

namespace News.Models.Serv
{
    public class ArticleServ : BaseServ
    {
        #region 公共方法

     
        public Article Get(long ID)
        {
            return _conn.Get<Article>(ID);
        }



        public bool Add(Article data, long userID)
        {
            data.IsDeleted = false;
            data.CreateTime = DateTime.Now;
            data.CreateUserID = userID;
            // A positive returned key means the insert succeeded.
            return _conn.Insert(data) > 0;
        }
        public bool Modify(Article data)
        {
            var mode = _conn.Get<Article>(data.Id);
            if (mode == null || mode.IsDeleted) throw new ApiException("数据不存在");

            // Copies the editable fields onto the loaded row; Id, CreateTime, CreateUserID and
            // IsDeleted stay as stored.
            mode.Author = data.Author;
            mode.ClassID = data.ClassID;
            mode.Detail = data.Detail;
            mode.ImgUrl = data.ImgUrl;
            mode.IsPublish = data.IsPublish;
            mode.Sort = data.Sort;
            mode.Source = data.Source;
            mode.SubTitle = data.SubTitle;
            mode.Title = data.Title;

            return _conn.Update(mode);
        }

        public bool Delete(long Id)
        {
            var mode = _conn.Get<Article>(Id);
            // A second delete of the same ID throws, since the row is already flagged.
            if (mode == null || mode.IsDeleted) throw new ApiException("数据不存在");
            mode.IsDeleted = true;
            return _conn.Update(mode);
        }
        #endregion
    }
}
