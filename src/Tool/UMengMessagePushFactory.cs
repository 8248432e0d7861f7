/*
 * Hands out push senders chosen by the recipient's role (user, craftsman or merchant) and by the
 * phone OS recorded at login. Six senders, one per role and OS, are built once in the static
 * constructor from fixed key and secret pairs. Each GetUMengPushTool overload returns one of these
 * shared instances, and any OS other than iOS or Android throws.
 */
using System;
using NSTool.UMengPush;

namespace CommunityBackend.Tool
{
    public class UMengMessagePushFactory
    {
        static UMengMessagePush umUserAndroidPusher;
        static UMengMessagePush umCraftmanAndroidPusher;
        static UMengMessagePush umMerchantAndroidPusher;

        static UMengMessagePush umUseriOSPusher;
        static UMengMessagePush umCraftmaniOSPusher;
        static UMengMessagePush umMerchantiOSPusher;

        /// <summary>
        /// The three overloads differ only in which pair of senders they choose from; callers need
        /// PhoneTypeByLogin set on the recipient.
        /// </summary>
        public static UMengMessagePush GetUMengPushTool(Models.Craftman c)
        {
            if (c.PhoneTypeByLogin == Models.OSType.iOS)
            {
                return umCraftmaniOSPusher;
            }
            else if (c.PhoneTypeByLogin == Models.OSType.Android)
            {
                return umCraftmanAndroidPusher;
            }
            else
            {
                throw new Exception("不支付推送的机型");
            }
        }


        public static UMengMessagePush GetUMengPushTool(Models.Merchant mer)
        {
            if (mer.PhoneTypeByLogin == Models.OSType.iOS)
            {
                return umMerchantiOSPusher;
            }
            else if (mer.PhoneTypeByLogin == Models.OSType.Android)
            {
                return umMerchantAndroidPusher;
            }
            else
            {
                throw new Exception("不支付推送的机型");
            }
        }

        public static UMengMessagePush GetUMengPushTool(Models.User user)
        {
            if (user.PhoneTypeByLogin == Models.OSType.iOS)
            {
                return umUseriOSPusher;
            }
            else if (user.PhoneTypeByLogin == Models.OSType.Android)
            {
                return umUserAndroidPusher;
            }
            else
            {
                throw new Exception("不支付推送的机型");
            }
        }

        /// <summary>
        /// Runs before any getter is first used, so every field is assigned by the time a sender is
        /// returned.
        /// </summary>
        static UMengMessagePushFactory()
        {
            umUserAndroidPusher = new UMengMessagePush(
                "YOUR_USER_ANDROID_APP_KEY",
                "YOUR_USER_ANDROID_APP_SECRET"
                );

            umCraftmanAndroidPusher = new UMengMessagePush(
                "YOUR_CRAFTMAN_ANDROID_APP_KEY",
                "YOUR_CRAFTMAN_ANDROID_APP_SECRET"
                );

            umMerchantAndroidPusher = new UMengMessagePush(
                "",
                ""
                );

            umUseriOSPusher = new UMengMessagePush(
                "YOUR_USER_IOS_APP_KEY",
                "YOUR_USER_IOS_APP_SECRET"
                );

            umCraftmaniOSPusher = new UMengMessagePush(
                "YOUR_CRAFTMAN_IOS_APP_KEY",
                "YOUR_CRAFTMAN_IOS_APP_SECRET"
                );

            umMerchantiOSPusher= new UMengMessagePush(
                "",
                ""
                );

        }
    }
}
