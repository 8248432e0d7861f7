/*
 * Holds a single settings row, cached for the life of the process, plus two shared static values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace CommunityBackend.Models
{
    /// <summary>
    /// Single-row settings record, read through GetQuameRio.
    /// </summary>
    public class QuameRio
    {
        [Display(Name = "版本标识")]
        public int QuameRioID { get; set; }
        public QuameRio()
        {
            
        }
        /// <summary>
        /// Entity Framework does not map static fields, so these values live only in memory. Any
        /// assignment affects the whole process.
        /// </summary>
        public static string UmenChatTribeName = "功夫人聊天群";
        public static string AdminPhone = "00000000000";
    }
    public static class QuameRioExtend
    {
        public static QuameRio onlyQuameRio = null;
        /// <summary>
        /// Once the row is cached, every later call returns it whatever context is passed, so
        /// database changes after the first load are not seen. A failed load leaves the cache null,
        /// so the next call queries again.
        /// </summary>
        public static QuameRio GetQuameRio(this CommunityEntities content)
        {
            if (onlyQuameRio != null)
            {
                return onlyQuameRio;
            }
            onlyQuameRio = content.GoHomes.FirstOrDefault();
            if (onlyQuameRio == null)
            {
                throw new Exception("GoHome不存在!");
            }
            return onlyQuameRio;
        }
    }
}
