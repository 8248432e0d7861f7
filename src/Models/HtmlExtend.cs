/*
 * Provides view helpers. Each list method loads a whole table untracked and turns it into
 * SelectListItem entries for drop-downs. Each name method maps an ID to display text. The rest
 * turn enums, booleans and nullable gender flags into display strings. All list methods go through
 * ToSelectListItem, which reads property names out of lambda expressions and then reads those
 * properties by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Reflection;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace CommunityBackend.Models
{
    public static class HtmlExtend
    {
        public static IList<SelectListItem> GetBBSForumList(this CommunityEntities content)
        {
            // AsNoTracking and ToList pull every forum row into memory, without change tracking,
            // before the conversion runs.
            return content.BBSForums.AsNoTracking().ToList().ToSelectListItem(
                    f => f.Title,
                    f => f.BBSForumID
                    );
        }
        /// <summary>
        /// Unlike the Get* lookups in the entity files, the name methods never throw on an unknown
        /// ID. They return fixed placeholder text instead.
        /// </summary>
        public static string GetBBSForumTitle(this CommunityEntities content, int BBSForumID)
        {
            BBSForum f = content.BBSForums.Where(i => i.BBSForumID == BBSForumID).FirstOrDefault();
            if (f == null)
            {
                return "未知版块";
            }
            return f.Title;
        }
        public static IList<SelectListItem> GetCommunityList(this CommunityEntities content)
        {
            return content.Communities.AsNoTracking().ToList().ToSelectListItem(
                    c => c.CommunityName,
                    c => c.CommunityID
                    );
        }
        public static string GetCommunityName(this CommunityEntities content, int CommunityID)
        {
            Community com = content.Communities.Where(c => c.CommunityID == CommunityID).FirstOrDefault();
            if (com == null)
            {
                return "未知社区";
            }
            return com.CommunityName;
        }
        public static IList<SelectListItem> GetInfoTypeList(this CommunityEntities content)
        {
            return content.InfoTypes.AsNoTracking().ToList().ToSelectListItem(
                    it => it.InfoTypeName,
                    it => it.InfoTypeID
                    );
        }
        public static string GetInfoTypeName(this CommunityEntities content, int InfoTypeID)
        {
            InfoType it = content.InfoTypes.Where(i => i.InfoTypeID == InfoTypeID).FirstOrDefault();
            if (it == null)
            {
                return "未知类型";
            }
            return it.InfoTypeName;
        }
        /// <summary>
        /// Only property-access lambdas work. A string property such as f =&gt; f.Title gives a
        /// MemberExpression body. An int property such as f =&gt; f.BBSForumID is boxed to Object,
        /// which gives a UnaryExpression whose operand holds the member; hence the two branches.
        /// Any other shape leaves the name empty, so no property is found and reading the first
        /// item fails.
        /// </summary>
        public static IList<SelectListItem> ToSelectListItem<T>(this IEnumerable<T> data,
            Expression<Func<T, Object>> Text,
            Expression<Func<T, Object>> Value,
            string selectValue = "",
            SelectListItem NewItem = null) where T : class, new()
        {
            List<SelectListItem> selectListItems = new List<SelectListItem>();
            if (NewItem != null)
            {
                selectListItems.Add(NewItem);
            }
            string textProperty = "";
            string valueProperty = "";
            if (Text.Body is MemberExpression)
            {
                textProperty = ((MemberExpression)Text.Body).Member.Name;
            }
            else if (Text.Body is UnaryExpression)
            {
                textProperty = ((Text.Body as UnaryExpression).Operand as MemberExpression).Member.Name;
            }
            if (Value.Body is MemberExpression)
            {
                valueProperty = ((MemberExpression)Value.Body).Member.Name;
            }
            else if (Value.Body is UnaryExpression)
            {
                valueProperty = ((Value.Body as UnaryExpression).Operand as MemberExpression).Member.Name;
            }

            // Properties are looked up on T by name only. A nested lambda such as x => x.A.B
            // therefore looks for a property B on T itself.
            Type type = new T().GetType();
            PropertyInfo pText = type.GetProperty(textProperty);
            PropertyInfo pValue = type.GetProperty(valueProperty);
            // Each value is converted with ToString, so a null property value on any item throws a
            // NullReferenceException.
            foreach (var item in data)
            {
                var selectListItem = new SelectListItem()
                {
                    Text = pText.GetValue(item).ToString(),
                    Value = pValue.GetValue(item).ToString()
                };
                // Matching compares strings: selectValue "3" selects the item whose ID is 3, and a
                // blank selectValue selects nothing. NewItem, when given, comes first and is never
                // marked selected by this loop.
                if (!string.IsNullOrWhiteSpace(selectValue) && selectValue == selectListItem.Value)
                {
                    selectListItem.Selected = true;
                }
                selectListItems.Add(selectListItem);
            }
            return selectListItems;
        }
        /// <summary>
        /// 获取枚举值上Display特性的名称
        /// </summary>
        /// <param name="value">枚举的值</param>
        /// <returns>Display特性的Name</returns>
        public static string GetDisplayName(this Enum value)
        {
            // GetMember looks up the name that ToString produces. A value that is not one defined
            // member yields no match, so First throws. A member without DisplayAttribute yields
            // null, so GetName throws.
            return value
                .GetType()
                .GetMember(value.ToString())
                .First()
                .GetCustomAttribute<DisplayAttribute>()
                .GetName();
        }
        public static string DisplayYesOrNoStr(this bool value)
        {
            if (value == true)
            {
                return "是";
            }
            return "否";
        }
        /// <summary>
        /// Maps true to male, false to female and null to unset.
        /// </summary>
        public static string DisplayGenderStr(this bool? value)
        {
            if (value == null)
            {
                return "未设";
            }
            if (value == true)
            {
                return "男";
            }
            else
            {
                return "女";
            }
        }
        /// <summary>
        /// Uses the same mapping as DisplayGenderStr, wrapped in MvcHtmlString so Razor writes it
        /// without encoding it again.
        /// </summary>
        public static MvcHtmlString DisplayForGender(this HtmlHelper helper, bool? value)
        {
            StringBuilder innerText = new StringBuilder();
            if (value == null)
            {
                innerText.Append("未设");
            }
            else
            {
                if (value == true)
                {
                    innerText.Append("男");
                }
                else
                {
                    innerText.Append("女");
                }
            }
            return new MvcHtmlString(innerText.ToString());
        }
    }
}
