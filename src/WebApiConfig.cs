/*
 * Sets up the whole HTTP surface of the Web API: a formatter list that holds only JSON, the
 * attribute routes, and a long ordered table of named convention routes that map URL shapes to
 * controller actions. Register is the single entry point. It sets the formatters first, then adds
 * attribute routes, then adds convention routes, some directly and some through the static
 * Register* helpers, each of which fills in the routes for one URL prefix. All methods share only
 * the HttpConfiguration passed in and append to its route collection. Web API tries routes in the
 * order they were added and takes the first match, so that order decides which action a URL
 * reaches when templates overlap. Every route name must be unique across all helpers.
 */
using CommunityBackend.Controllers;
using CommunityBackend.Controllers.Api;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;

namespace CommunityBackend
{
    /// <summary>
    /// Holds no fields; everything it does is written into the HttpConfiguration it is handed.
    /// Route names must be unique within that configuration's route collection, so running Register
    /// a second time on the same configuration fails when the first repeated name is added.
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// Changes the formatters and routes of the given configuration in place and returns
        /// nothing. Steps run from top to bottom, and the position of each route and Register* call
        /// in this sequence is its position in the matching order.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            // 进行json到js语言的兼容设置
            var json_formatter = new JsonMediaTypeFormatter();
            // With Ignore, when Json.NET meets an object that is already being serialized higher
            // up the same path, it leaves out that property instead of throwing a self-referencing
            // loop exception. The client gets a tree without the back-reference rather than an
            // error response.
            json_formatter.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            // Clearing removes the default XML and form-url-encoded formatters, so content
            // negotiation can only pick JSON. A response is written as JSON even when the client
            // asks for XML, and a request body in any other content type has no formatter that can
            // read it.
            config.Formatters.Clear();
            // This configured instance is the only entry in the list, so its serializer settings
            // apply to every response the API writes through formatters.
            config.Formatters.Add(json_formatter);

            // Web API configuration and services
            config.MapHttpAttributeRoutes();

            // Web API routes
            config.Routes.MapHttpRoute(
                name: "ServicesOfMerchant",
                routeTemplate: "api/Service/ByMerchant/{Phonenum}",
                defaults: new { controller = "Service", action = "GetByMerchant" }
            );
            // The {AgreementType} segment has no default, so it is required and a bare
            // api/Agreement does not match this route. The value arrives as a route value for the
            // fixed GetAgreement action.
            config.Routes.MapHttpRoute(
                name: "GetAgreement",
                routeTemplate: "api/Agreement/{AgreementType}",
                defaults: new { controller = "Agreement", action = "GetAgreement" }
            );
            // The two LocalNews routes share a prefix but differ in segment count. For example,
            // api/LocalNews/10/2 lands here with pageSize 10 and pageIndex 2, while
            // api/LocalNews/5 falls through to the next route as LocalNewsID 5. Giving pageIndex a
            // default would let the three-segment URL match here first, with pageSize 5.
            config.Routes.MapHttpRoute(
                name: "LocalNewsList",
                routeTemplate: "api/LocalNews/{pageSize}/{pageIndex}",
                defaults: new { controller = "LocalNews", action = "GetLocalNewses" }
            );
            // Reached for every URL with one value after api/LocalNews, because the list route
            // above needs exactly two.
            config.Routes.MapHttpRoute(
                name: "LocalNewsInfo",
                routeTemplate: "api/LocalNews/{LocalNewsID}",
                defaults: new { controller = "LocalNews", action = "GetLocalNews" }
            );
            // The URL word is InfoNews but the controller default is InfoNew, so the class
            // resolved is the InfoNew controller; the URL and the controller name are separate
            // strings. A list request needs all four values, e.g. api/InfoNews/3/1/20/0.
            config.Routes.MapHttpRoute(
                name: "InfoNewsList",
                routeTemplate: "api/InfoNews/{CommunityID}/{InfoTypeID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "InfoNew", action = "GetInfoNews" }
            );
            // One value after api/InfoNews selects this route, so api/InfoNews/42 gives InfoNewID
            // 42 to GetInfoNew. The list route above needs four values and never takes a one-value
            // URL.
            config.Routes.MapHttpRoute(
                name: "InfoTypeInfo",
                routeTemplate: "api/InfoNews/{InfoNewID}",
                defaults: new { controller = "InfoNew", action = "GetInfoNew" }
            );
            // Added before the list route, but the two cannot collide: this one matches exactly
            // one value after api/PreInfo and the list route exactly three.
            config.Routes.MapHttpRoute(
                name: "PreInfoDetail",
                routeTemplate: "api/PreInfo/{PreInfoID}",
                defaults: new { controller = "PreInfo", action = "GetPreInfo" }
            );
            // TypeID, pageSize and pageIndex are all required, e.g. api/PreInfo/2/10/0. A request
            // that leaves out pageIndex has two values and matches neither of these PreInfo
            // routes.
            config.Routes.MapHttpRoute(
                name: "PreInfoList",
                routeTemplate: "api/PreInfo/{TypeID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "PreInfo", action = "GetPreInfoes" }
            );
            // The literal Notice separates this list from the Repair route below. CommunityID,
            // pageSize and pageIndex are all required.
            config.Routes.MapHttpRoute(
                name: "EstateNoticeList",
                routeTemplate: "api/estate/Notice/{CommunityID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "Estate", action = "GetNotices" }
            );
            // A template made only of literals carries no route values, so everything
            // PostEstateRepair needs must come from the request body or query string. The default
            // fixes the action, so the HTTP methods a request may use depend on how that action is
            // declared, not on this route.
            config.Routes.MapHttpRoute(
                name: "EstatRepairReport",
                routeTemplate: "api/estate/Repair",
                defaults: new { controller = "Estate", action = "PostEstateRepair" }
            );
            // One value after api/Identify selects Query, and two values select Check below. Both
            // templates start with a parameter rather than a literal, so the number of segments is
            // the only thing that tells them apart.
            config.Routes.MapHttpRoute(
                name: "IdentifyCodeGet",
                routeTemplate: "api/Identify/{phonenum}",
                defaults: new { controller = "Identify", action = "Query" }
            );
            // The code travels in the URL path as a plain route value for Check, so as a single
            // segment it cannot contain a slash.
            config.Routes.MapHttpRoute(
                name: "IdentifyCodeCheck",
                routeTemplate: "api/Identify/{phonenum}/{IdentifyCode}",
                defaults: new { controller = "Identify", action = "Check" }
            );

            // 登陆、帐户相关
            RegisterUser(config);
            // The User, Merchant and Craftman helpers each own a distinct first segment after
            // api/, so their order relative to one another does not change which route matches.
            // Only the uniqueness of route names across them matters.
            RegisterMerchant(config);
            // RegisterCraftman relies on its own internal order: its literal Reg route is added
            // before the catch-all api/Craftman/{phonenum}.
            RegisterCraftman(config);

            // No action is given, so Web API picks the HeadImage action by HTTP method: a GET goes
            // to a method named Get or starting with Get, a POST to one starting with Post, and so
            // on. Among those, it chooses the one whose parameters fit phonenum and HeadType.
            config.Routes.MapHttpRoute(
                name: "HeadImage",
                routeTemplate: "api/HeadImage/{phonenum}/{HeadType}",
                defaults: new { controller = "HeadImage" }
            );
            // The action is chosen by HTTP method, as for HeadImage. Only phonenum comes from the
            // path, so any other input must come from the request body or query string.
            config.Routes.MapHttpRoute(
                name: "IdenPhoto",
                routeTemplate: "api/IdenPhoto/{phonenum}",
                defaults: new { controller = "IdenPhoto" }
            );
            // The action is chosen by HTTP method as well. phonenum and UserType are both
            // required, so a URL with only a phone number does not match.
            config.Routes.MapHttpRoute(
                name: "Feedback",
                routeTemplate: "api/Feedback/{phonenum}/{UserType}",
                defaults: new { controller = "Feedback" }
            );
            // The prefixes of the remaining helpers and routes do not overlap one another, so
            // moving one of these calls changes the matching order but not which action any URL
            // reaches.
            RegisterStaticData(config);
            // Inside RegisterRepairOrder the single-ID lookup sits before the Place routes. That
            // works because their segment counts differ.
            RegisterRepairOrder(config);
            // RegisterPreorder also adds its ID lookup first; its other templates all have a
            // literal and more values, so none is shadowed.
            RegisterPreorder(config);
            RegisterRemark(config);
            // RegisterStore depends on its internal order: the literal SelfStore route is added
            // before the {StoreID} catch-all.
            RegisterStore(config);
            // RegisterWare keeps its catch-all {WareID} route last.
            RegisterWare(config);
            RegisterSale(config);
            // RegisterPay fixes the action on every route, so none of the payment routes relies on
            // selection by HTTP method name.
            RegisterPay(config);
            // Count is required and has no constraint, so a non-numeric value still matches this
            // route and is left to parameter binding in GetTop.
            config.Routes.MapHttpRoute(
                name: "AdvartGetTops",
                routeTemplate: "api/Advart/Top/{Count}",
                defaults: new { controller = "Advart", action = "GetTop" }
            );
            // Same shape as the Advart route: one required Count value and a fixed action.
            config.Routes.MapHttpRoute(
                name: "RollingMsg",
                routeTemplate: "api/RollingMsg/{Count}",
                defaults: new { controller = "RollingMsg", action = "GetRollingMsgs" }
            );
            // Made only of literals, so it matches only this exact path. Route literals compare
            // without regard to letter case, so only the case of the letters can differ.
            config.Routes.MapHttpRoute(
                name: "VersionCheck",
                routeTemplate: "api/Version/IosChecking",
                defaults: new { controller = "Version", action = "GetIosChecking" }
            );
            // BBS and CraftBBS add parallel routes under different prefixes. The CraftBBS Forum,
            // Search and Recommended templates have no CommunityID segment.
            RegisterBBS( config );
            RegisterCraftBBS(config);
            RegisterCoupon(config);
            // RegisterMember keys joining by phone and card ID, but quitting only by a member ID.
            RegisterMember(config);
            // RegisterShopCart requires a Count on both its Add and Remove routes.
            RegisterShopCart(config);
            // RegisterDeliverInfo mixes api/deliverInfo and api/DeliverInfo. Literal matching
            // ignores case, so both belong to the same prefix.
            RegisterDeliverInfo(config);
        }

        /// <summary>
        /// Adds every api/Pay route. There are two kinds. Templates made only of literals, such as
        /// the Notify and Withdraw routes, must take their input from the body or query string.
        /// Query and Make routes take IDs, phone numbers and amounts as required path segments.
        /// Within this helper, no two templates have both the same segment count and the same
        /// literal, so their order here does not affect matching.
        /// </summary>
        static void RegisterPay(HttpConfiguration config)
        {
            // SaleOrderID is the only route value. It has no default, so
            // api/Pay/QueryPaymentForSale alone does not match any Pay route.
            config.Routes.MapHttpRoute(
                name: "QueryPaymentForSale",
                routeTemplate: "api/Pay/QueryPaymentForSale/{SaleOrderID}",
                defaults: new { controller = "Pay", action = "QueryPaymentForSale" }
            );
            // The template has no parameters, so the notification payload must arrive in the body
            // or query string.
            config.Routes.MapHttpRoute(
                name: "NotifySaleOrderPaidByAlipay",
                routeTemplate: "api/Pay/NotifySaleOrderPaidByAlipay",
                defaults: new { controller = "Pay", action = "NotifySaleOrderPaidByAlipay" }
            );
            // Same shape as QueryPaymentForSale: one required SaleOrderID, but a different literal
            // and action.
            config.Routes.MapHttpRoute(
                name: "QueryWXSOPreorder",
                routeTemplate: "api/Pay/QueryWXSOPreorder/{SaleOrderID}",
                defaults: new { controller = "Pay", action = "QueryWXSOPreorder" }
            );
            // Made only of literals, like the Alipay sale notification route above; the two differ
            // only in literal and action.
            config.Routes.MapHttpRoute(
                name: "NotifySaleOrderPaidByWX",
                routeTemplate: "api/Pay/NotifySaleOrderPaidByWX",
                defaults: new { controller = "Pay", action = "NotifySaleOrderPaidByWX" }
            );

            // Repair margin notifications have a separate literal and action for each payment
            // channel. This is the WeiXin one, paired with the Alipay route below.
            config.Routes.MapHttpRoute(
                name: "PayNotifyRepairMarginByWeiXin",
                routeTemplate: "api/Pay/NotifyRepairMarginByWeiXin",
                defaults: new { controller = "Pay", action = "NotifyRepairMarginByWeiXin" }
            );

            // Alipay counterpart of the repair margin route above, with the same literal-only
            // shape.
            config.Routes.MapHttpRoute(
                name: "PayNotifyRepairMarginByAlipay",
                routeTemplate: "api/Pay/NotifyRepairMarginByAlipay",
                defaults: new { controller = "Pay", action = "NotifyRepairMarginByAlipay" }
            );

            // User recharge notification through Alipay. Its WeiXin counterpart below uses a URL
            // literal spelled differently from its action.
            config.Routes.MapHttpRoute(
                name: "PayNotifyUserChargeByAlipay",
                routeTemplate: "api/Pay/NotifyUserChargeByAlipay",
                defaults: new { controller = "Pay", action = "NotifyUserChargeByAlipay" }
            );

            // The URL literal NotifyUserRechangePaidByWX, the action NotifyUserChangeByWX and the
            // route name are three different strings. Clients must call the literal, and renaming
            // the action means changing only the default here, not the URL.
            config.Routes.MapHttpRoute(
                name: "PayNotifyUserChangePaidByWX",
                routeTemplate: "api/Pay/NotifyUserRechangePaidByWX",
                defaults: new { controller = "Pay", action = "NotifyUserChangeByWX" }
            );

            // Craftman counterpart of the user Alipay recharge notification. Here the literal and
            // the action are the same string.
            config.Routes.MapHttpRoute(
                name: "NotifyCraftmanChargeByAlipay",
                routeTemplate: "api/Pay/NotifyCraftmanChargeByAlipay",
                defaults: new { controller = "Pay", action = "NotifyCraftmanChargeByAlipay" }
            );

            // Here the literal, the action and the route name are all
            // NotifyCraftmanRechangePaidByWX, unlike the user WeiXin route above.
            config.Routes.MapHttpRoute(
                name: "NotifyCraftmanRechangePaidByWX",
                routeTemplate: "api/Pay/NotifyCraftmanRechangePaidByWX",
                defaults: new { controller = "Pay", action = "NotifyCraftmanRechangePaidByWX" }
            );

            // Phonenum and PaymentID are both required. The URL literal UserRechargePreorder lacks
            // the Query prefix that the action name has.
            config.Routes.MapHttpRoute(
                name: "QueryUserRechargePreorder",
                routeTemplate: "api/Pay/UserRechargePreorder/{Phonenum}/{PaymentID}",
                defaults: new { controller = "Pay", action = "QueryUserRechargePreorder" }
            );

            // Craftman version of the route above, with the same two required values and the same
            // difference between literal and action name.
            config.Routes.MapHttpRoute(
                name: "QueryCraftmanRechargePreorder",
                routeTemplate: "api/Pay/CraftmanRechargePreorder/{Phonenum}/{PaymentID}",
                defaults: new { controller = "Pay", action = "QueryCraftmanRechargePreorder" }
            );

            // Keyed by RepairOrderID rather than a phone number, with PaymentID as the second
            // required value.
            config.Routes.MapHttpRoute(
                name: "QueryRepairOrderMarginPreorder",
                routeTemplate: "api/Pay/RepairOrderMarginPreorder/{RepairOrderID}/{PaymentID}",
                defaults: new { controller = "Pay", action = "QueryRepairOrderMarginPreorder" }
            );

            // Made only of literals, so the details of the user's withdrawal request must come
            // from the body or query string.
            config.Routes.MapHttpRoute(
                name: "PostWithdrawRequestForUser",
                routeTemplate: "api/Pay/WithdrawRequestForUser",
                defaults: new { controller = "Pay", action = "PostWithdrawRequestForUser" }
            );

            // Craftman counterpart of the user withdrawal route, with the same literal-only shape.
            config.Routes.MapHttpRoute(
                name: "PostWithdrawRequestForCraftman",
                routeTemplate: "api/Pay/WithdrawRequestForCraftman",
                defaults: new { controller = "Pay", action = "PostWithdrawRequestForCraftman" }
            );

            // paysum is a path segment, so the amount is whatever text the client puts there. A
            // URL ending in /500 gives paysum "500", and no route constraint limits it to digits.
            config.Routes.MapHttpRoute(
                name: "MakeCraftmanChargePayment",
                routeTemplate: "api/Pay/MakeCraftmanChargePayment/{phonenum}/{paysum}",
                defaults: new { controller = "Pay", action = "MakeCraftmanChargePayment" }
            );

            // User version of the charge route above: phonenum and paysum are both required and
            // neither is constrained.
            config.Routes.MapHttpRoute(
                name: "MakeUserChargePayment",
                routeTemplate: "api/Pay/MakeUserChargePayment/{phonenum}/{paysum}",
                defaults: new { controller = "Pay", action = "MakeUserChargePayment" }
            );

            // Same layout as the charge routes, but keyed by RepairOrderID instead of a phone
            // number.
            config.Routes.MapHttpRoute(
                name: "MakeRepairMarginPayment",
                routeTemplate: "api/Pay/MakeRepairMarginPayment/{RepairOrderID}/{paysum}",
                defaults: new { controller = "Pay", action = "MakeRepairMarginPayment" }
            );
        }

        /// <summary>
        /// Adds the delivery address routes. Add and Update carry the address, receiver phone and
        /// receiver as path segments. Each of those values must therefore be URL-encoded, non-empty
        /// and free of slashes, or the URL does not match.
        /// </summary>
        static void RegisterDeliverInfo(HttpConfiguration config)
        {
            // ByUser is a literal, so this route is told apart from the other four-segment
            // DeliverInfo routes by that word, not by the value.
            config.Routes.MapHttpRoute(
                name: "DeliverInfosOfUser",
                routeTemplate: "api/deliverInfo/ByUser/{phonenum}",
                defaults: new { controller = "DeliverInfo", action = "GetDeliverInfos" }
            );
            // Segments bind by position only. For example,
            // api/DeliverInfo/Add/p/Street%201/p2/Name fills Phonenum, then Address "Street 1",
            // then ReceiverPhone and Receiver. Swapping two segments swaps the values the action
            // receives.
            config.Routes.MapHttpRoute(
                name: "DeliverInfoAdd",
                routeTemplate: "api/DeliverInfo/Add/{Phonenum}/{Address}/{ReceiverPhone}/{Receiver}",
                defaults: new { controller = "DeliverInfo", action = "Add" }
            );
            // Same segment layout as Add, with DeliverInfoID in place of Phonenum, so the record
            // is picked by its ID rather than by its owner.
            config.Routes.MapHttpRoute(
                name: "DeliverInfoUpdate",
                routeTemplate: "api/DeliverInfo/Update/{DeliverInfoID}/{Address}/{ReceiverPhone}/{Receiver}",
                defaults: new { controller = "DeliverInfo", action = "Update" });
            // Takes only the DeliverInfoID. Remove, SetDefault and Default all have one value
            // after their literal, so the literal alone decides the action.
            config.Routes.MapHttpRoute(
                name: "DeliverInfoRemove",
                routeTemplate: "api/DeliverInfo/Remove/{DeliverInfoID}",
                defaults: new { controller = "DeliverInfo", action = "Remove" }
            );
            // SetDefault takes an ID, while the Default route below takes a phone number. The
            // literals SetDefault and Default keep them apart.
            config.Routes.MapHttpRoute(
                name: "DeliverInfoSetDefault",
                routeTemplate: "api/DeliverInfo/SetDefault/{DeliverInfoID}",
                defaults: new { controller = "DeliverInfo", action = "SetDefault" }
            );
            // Looked up by Phonenum, so it needs no ID from the client.
            config.Routes.MapHttpRoute(
                name: "DeliverInfoGetDefault",
                routeTemplate: "api/DeliverInfo/Default/{Phonenum}",
                defaults: new { controller = "DeliverInfo", action = "GetDefault" }
            );
        }

        /// <summary>
        /// Adds the shopping cart routes. Each is keyed by phonenum as the first value after its
        /// literal.
        /// </summary>
        static void RegisterShopCart(HttpConfiguration config)
        {
            // A single phonenum after the Details literal.
            config.Routes.MapHttpRoute(
                name: "ShopCartDetails",
                routeTemplate: "api/ShopCart/Details/{phonenum}",
                defaults: new { controller = "ShopCart", action = "GetDetails" }
            );
            // Add and Remove below share the same three values. Count is required in both, so a
            // remove request always names an amount.
            config.Routes.MapHttpRoute(
                name: "ShopCartAdd",
                routeTemplate: "api/ShopCart/Add/{phonenum}/{WareID}/{Count}",
                defaults: new { controller = "ShopCart", action = "Add" }
            );
            // Same layout as Add; only the literal Remove picks a different action.
            config.Routes.MapHttpRoute(
                name: "ShopCartRemove",
                routeTemplate: "api/ShopCart/Remove/{phonenum}/{WareID}/{Count}",
                defaults: new { controller = "ShopCart", action = "Remove" }
            );
            // Keyed by MerchantID instead of WareID, with no Count segment.
            config.Routes.MapHttpRoute(
                name: "ShopCartRemoveByM",
                routeTemplate: "api/ShopCart/RemoveByM/{phonenum}/{MerchantID}",
                defaults: new { controller = "ShopCart", action = "RemoveByM" }
            );
        }

        /// <summary>
        /// Adds the ware routes with the catch-all {WareID} last. The segment counts also differ
        /// here, so order is not the only thing that keeps them apart.
        /// </summary>
        static void RegisterWare( HttpConfiguration config )
        {
            // WareTypeID is optional. api/Ware/BestSales/10 matches with Count 10 and no
            // WareTypeID route value, while api/Ware/BestSales/10/3 adds WareTypeID 3. Only the
            // last segment can be optional this way; if Count were optional too,
            // api/Ware/BestSales alone would match.
            config.Routes.MapHttpRoute(
                name: "BestSalesWare",
                routeTemplate: "api/Ware/BestSales/{Count}/{WareTypeID}",
                defaults: new { controller = "Ware", action = "GetBestSalesWares", WareTypeID = RouteParameter.Optional }
            );

            // Keyword is one path segment, so a search term containing a slash cannot be passed.
            config.Routes.MapHttpRoute(
                name: "WareSearch",
                routeTemplate: "api/Ware/Search/{Keyword}",
                defaults: new { controller = "Ware", action = "Search" }
            );

            // Matches any single value after api/Ware, so any new route with a literal and no
            // value under api/Ware must be added above this one.
            config.Routes.MapHttpRoute(
                name: "WareInfo",
                routeTemplate: "api/Ware/{WareID}",
                defaults: new { controller = "Ware", action = "GetWare" }
            );
        }

        /// <summary>
        /// The ID lookup is added first, but it takes only one value after api/Preorder. Every
        /// other Preorder route has a literal plus at least two values, so none of them is
        /// shadowed.
        /// </summary>
        static void RegisterPreorder(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DetailOfPreorder",
                routeTemplate: "api/Preorder/{PreorderID}",
                defaults: new { controller = "Preorder", action = "GetPreorder" }
            );
            // Both the user's and the merchant's phone numbers are required path values, in that
            // order.
            config.Routes.MapHttpRoute(
                name: "PlacePreorder",
                routeTemplate: "api/Preorder/Place/{UserPhone}/{MerchantPhone}",
                defaults: new { controller = "Preorder", action = "Place" }
            );
            // UserPhone comes before PreorderID in the path.
            config.Routes.MapHttpRoute(
                name: "CancelForPreorder",
                routeTemplate: "api/Preorder/CancelByUser/{UserPhone}/{PreorderID}",
                defaults: new { controller = "Preorder", action = "CancelByUser" }
            );
            // Paged list keyed by MerchantPhone; pageSize and pageIndex are both required.
            config.Routes.MapHttpRoute(
                name: "PreordersOfMerchant",
                routeTemplate: "api/Preorder/ByMerchant/{MerchantPhone}/{pageSize}/{pageIndex}",
                defaults: new { controller = "Preorder", action = "GetPreordersByMerchant" }
            );
            // Same paging layout as ByMerchant, keyed by UserPhone; only the literal separates
            // them.
            config.Routes.MapHttpRoute(
                name: "PreordersOfUser",
                routeTemplate: "api/Preorder/ByUser/{UserPhone}/{pageSize}/{pageIndex}",
                defaults: new { controller = "Preorder", action = "GetPreordersByUser" }
            );
        }

        /// <summary>
        /// Adds the repair order routes. The {OrderID} lookup is the only template with a single
        /// value after api/RepairOrder, so it cannot take a URL meant for one of the literal
        /// routes.
        /// </summary>
        static void RegisterRepairOrder(HttpConfiguration config)
        {
            // PageSize and PageIndex are capitalised here while some other groups use pageSize and
            // pageIndex. Route values are looked up without regard to case, so this makes no
            // difference to binding.
            config.Routes.MapHttpRoute(
                name: "RepairOrdersOfCraftman",
                routeTemplate: "api/RepairOrder/Craftman/{phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "RepairOrder", action = "GetRepairOrders" }// GetRepairOrders
            );
            // The complete and not-complete histories have identical layouts; the literal alone
            // picks which action runs.
            config.Routes.MapHttpRoute(
                name: "RepairUserHistoryForComplete",
                routeTemplate: "api/RepairOrder/UserHistoryForComplete/{phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "RepairOrder", action = "UserHistoryForComplete" }
            );
            // Mirror of the route above, reaching UserHistoryForNotComplete.
            config.Routes.MapHttpRoute(
                name: "RepairUserHistoryForNotComplete",
                routeTemplate: "api/RepairOrder/UserHistoryForNotComplete/{phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "RepairOrder", action = "UserHistoryForNotComplete" }
            );
            // Requires phonenum first and OrderID second.
            config.Routes.MapHttpRoute(
                name: "RepairOrderToCancel",
                routeTemplate: "api/RepairOrder/Cancel/{phonenum}/{OrderID}",
                defaults: new { controller = "RepairOrder", action = "Cancel" }
            );
            // Catch-all for one value after api/RepairOrder; the other templates here all start
            // with a literal.
            config.Routes.MapHttpRoute(
                name: "DetailOfRepairOrder",
                routeTemplate: "api/RepairOrder/{OrderID}",
                defaults: new { controller = "RepairOrder", action = "GetRepairOrder" }
            );
            // Place takes only the user's phone. PlaceForOne below adds a CraftmanPhone, and the
            // QuickPlace pair repeats the same split.
            config.Routes.MapHttpRoute(
                name: "PlaceRepairOrder",
                routeTemplate: "api/RepairOrder/Place/{phonenum}",
                defaults: new { controller = "RepairOrder", action = "Place" }
            );
            // Five segments, with the literal PlaceForOne, so this route cannot clash with Place,
            // which has four.
            config.Routes.MapHttpRoute(
                name: "PlaceRepairOrderForOne",
                routeTemplate: "api/RepairOrder/PlaceForOne/{UserPhone}/{CraftmanPhone}",
                defaults: new { controller = "RepairOrder", action = "PlaceForOne" }
            );
            // Same shape as Place, reaching QuickPlace.
            config.Routes.MapHttpRoute(
                name: "QuickPlaceRepairOrder",
                routeTemplate: "api/RepairOrder/QuickPlace/{UserPhone}",
                defaults: new { controller = "RepairOrder", action = "QuickPlace" }
            );
            // Same shape as PlaceForOne, reaching QuickPlaceForOne.
            config.Routes.MapHttpRoute(
                name: "QuickPlaceRepairOrderForOne",
                routeTemplate: "api/RepairOrder/QuickPlaceForOne/{UserPhone}/{CraftmanPhone}",
                defaults: new { controller = "RepairOrder", action = "QuickPlaceForOne" }
            );
            // Single OrderID after the Applicants literal.
            config.Routes.MapHttpRoute(
                name: "GetApplicantsOfRepairOrder",
                routeTemplate: "api/RepairOrder/Applicants/{OrderID}",
                defaults: new { controller = "RepairOrder", action = "GetApplicants" }
            );
           
        }

        /// <summary>
        /// Order matters in this helper. SelfStore and {StoreID} both have one segment after
        /// api/Store, and SelfStore is added first, so api/Store/SelfStore reaches GetSelfStore. If
        /// the StoreID route came first, the word SelfStore would be bound as a StoreID.
        /// </summary>
        static void RegisterStore(HttpConfiguration config)
        {
            // Best sellers for one store, separate from api/Ware/BestSales, which takes a count
            // and an optional ware type.
            config.Routes.MapHttpRoute(
                name: "BestSalesWares",
                routeTemplate: "api/Store/BestSalesWares/{StoreID}",
                defaults: new { controller = "Store", action = "GetBestSalesWares" }
            );

            // One required Count after the Recommended literal.
            config.Routes.MapHttpRoute(
                name: "RecommendedStores",
                routeTemplate: "api/Store/Recommended/{Count}",
                defaults: new { controller = "Store", action = "GetRecommendedStores" }
            );

            // Both trailing values are optional, so this matches one, two or three values after
            // GetWares. api/Store/GetWares/7 gives StoreID 7 only, .../7/true adds SortByDate, and
            // .../7/true/20 adds Count. Segments bind by position, so Count cannot be given
            // without SortByDate.
            config.Routes.MapHttpRoute(
                name: "StoreGetWare",
                routeTemplate: "api/Store/GetWares/{StoreID}/{SortByDate}/{Count}",
                defaults: new { controller = "Store", action = "GetWares",
                    SortByDate=RouteParameter.Optional, Count=RouteParameter.Optional }
            );
            // StoreID is required and there are no optional values.
            config.Routes.MapHttpRoute(
                name: "StoreGetDescWares",
                routeTemplate: "api/Store/GetDescWares/{StoreID}",
                defaults: new { controller = "Store", action = "GetDescWares"
                }
            );

            // WareTypeID is optional, so a URL with only StoreID matches and no WareTypeID route
            // value is supplied.
            config.Routes.MapHttpRoute(
                name: "StoreGetRecommendWares",
                routeTemplate: "api/Store/RecommendedWares/{StoreID}/{WareTypeID}",
                defaults: new { controller = "Store", action = "GetRecommendWares", WareTypeID = RouteParameter.Optional }
            );

            // Keyword is a single path segment, as in the ware search.
            config.Routes.MapHttpRoute(
                name: "StoreSearch",
                routeTemplate: "api/Store/Search/{Keyword}",
                defaults: new { controller = "Store", action = "Search" }
            );

            // No value in the path, so which store is meant must come from something other than
            // route values.
            config.Routes.MapHttpRoute(
                name: "StoreSelfInfo",
                routeTemplate: "api/Store/SelfStore",
                defaults: new { controller = "Store", action = "GetSelfStore" }
            );

            // Catch-all for one value after api/Store. It must stay last in this helper so that
            // routes with a literal and no value, like SelfStore, remain reachable.
            config.Routes.MapHttpRoute(
                name: "StoreInfo",
                routeTemplate: "api/Store/{StoreID}",
                defaults: new { controller = "Store", action = "GetStore" }
            );
        }

        /// <summary>
        /// Adds the membership routes. No template here has a parameter right after api/Member, so
        /// order does not affect matching.
        /// </summary>
        static void RegisterMember(HttpConfiguration config)
        {
            // Both phonenum and MemberCardID are required to join.
            config.Routes.MapHttpRoute(
                name: "MemberOfAdding",
                routeTemplate: "api/Member/Join/{phonenum}/{MemberCardID}",
                defaults: new { controller = "Member", action = "JoinAsMember" }
            );
            // Quit is keyed by MemberID alone, a different value from the MemberCardID used to
            // join.
            config.Routes.MapHttpRoute(
                name: "MemberOfRemoving",
                routeTemplate: "api/Member/Quit/{MemberID}",
                defaults: new { controller = "Member", action = "QuitFromMember" }
            );
            // A single phonenum after the AllCards literal.
            config.Routes.MapHttpRoute(
                name: "MemberOfAllCards",
                routeTemplate: "api/Member/AllCards/{phonenum}",
                defaults: new { controller = "Member", action = "GetAllMemberCards" }
            );
            // Both Phonenum and Category are required; neither has a default.
            config.Routes.MapHttpRoute(
                name: "MemberCardsByUser",
                routeTemplate: "api/Member/MyCards/{Phonenum}/{Category}",
                defaults: new { controller = "Member", action = "GetMemberCardsByUser" }
            );
            // A single MemberCardID after the CardInfo literal.
            config.Routes.MapHttpRoute(
                name: "MemberCardInfo",
                routeTemplate: "api/Member/CardInfo/{MemberCardID}",
                defaults: new { controller = "Member", action = "GetMemberCard" }
            );
        }

        /// <summary>
        /// Adds the remark routes. GetByCraftman and GetByMerchant each have two routes that name
        /// the same action and are told apart only by segment count.
        /// </summary>
        static void RegisterRemark(HttpConfiguration config)
        {
            // AddForSale, AddForRepair and AddForPreorder are made only of literals, so the remark
            // content and its target come from the body or query string.
            config.Routes.MapHttpRoute(
                name: "RemarkAddForSale",
                routeTemplate: "api/Remark/AddForSale",
                defaults: new { controller = "Remark", action = "AddForSale" }
            );
            config.Routes.MapHttpRoute(
                name: "RemarkAddForRepair",
                routeTemplate: "api/Remark/AddForRepair",
                defaults: new { controller = "Remark", action = "AddForRepair" }
            );
            config.Routes.MapHttpRoute(
                name: "RemarkAddForPreorder",
                routeTemplate: "api/Remark/AddForPreorder",
                defaults: new { controller = "Remark", action = "AddForPreorder" }
            );

            // Only RemarkID is in the path; the text of the reply must come from the request
            // itself.
            config.Routes.MapHttpRoute(
                name: "RemarkReply",
                routeTemplate: "api/Remark/Reply/{RemarkID}",
                defaults: new { controller = "Remark", action = "Reply" }
            );


            // A single RepairOrderID after the GetByRepair literal.
            config.Routes.MapHttpRoute(
                name: "RemarkGetByRepair",
                routeTemplate: "api/Remark/GetByRepair/{RepairOrderID}",
                defaults: new { controller = "Remark", action = "GetByRepair" }
            );
            // A single PreorderID after the GetByPreorder literal.
            config.Routes.MapHttpRoute(
                name: "RemarkGetByPreorder",
                routeTemplate: "api/Remark/GetByPreorder/{PreorderID}",
                defaults: new { controller = "Remark", action = "GetByPreorder" }
            );
            // Two values after GetByCraftman match here (phonenum, Count); three values match the
            // paged route below (phonenum, pageSize, pageIndex). Both name GetByCraftman, so the
            // set of route values is what the action selector uses to choose among methods of that
            // name.
            config.Routes.MapHttpRoute(
                name: "RemarkGetByCraftman",
                routeTemplate: "api/Remark/GetByCraftman/{phonenum}/{Count}",
                defaults: new { controller = "Remark", action = "GetByCraftman" }
            );
            // For example, api/Remark/GetByCraftman/p/10/0 yields pageSize 10 and pageIndex 0.
            // Dropping the last value sends 10 to the route above as Count instead.
            config.Routes.MapHttpRoute(
                name: "RemarkGetPageByCraftman",
                routeTemplate: "api/Remark/GetByCraftman/{phonenum}/{pageSize}/{pageIndex}",
                defaults: new { controller = "Remark", action = "GetByCraftman" }
            );
            // Merchant counterpart of the count-based craftman route.
            config.Routes.MapHttpRoute(
                name: "RemarkGetByMerchant",
                routeTemplate: "api/Remark/GetByMerchant/{phonenum}/{Count}",
                defaults: new { controller = "Remark", action = "GetByMerchant" }
            );
            // Paged counterpart for merchants; as with craftmen, the segment count alone decides
            // between Count and paging.
            config.Routes.MapHttpRoute(
                name: "RemarkGetPageByMerchant",
                routeTemplate: "api/Remark/GetByMerchant/{phonenum}/{pageSize}/{pageIndex}",
                defaults: new { controller = "Remark", action = "GetByMerchant" }
            );
            // Users have only the count-based form here; no paged GetByUser route exists in this
            // table.
            config.Routes.MapHttpRoute(
                name: "RemarkGetByUser",
                routeTemplate: "api/Remark/GetByUser/{phonenum}/{Count}",
                defaults: new { controller = "Remark", action = "GetByUser" }
            );

            // A single RemarkID after the GetReplies literal.
            config.Routes.MapHttpRoute(
                name: "RemarkGetReplies",
                routeTemplate: "api/Remark/GetReplies/{RemarkID}",
                defaults: new { controller = "Remark", action = "GetReplies" }
            );

            // WareID, pageSize and pageIndex are all required.
            config.Routes.MapHttpRoute(
                name: "RemarkGetByWare",
                routeTemplate: "api/Remark/GetByWare/{WareID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "Remark", action = "GetByWare" }
            );

        }

        /// <summary>
        /// Adds the coupon routes. CouponsOfUser and CouponGetByUser both target GetCouponByUser
        /// but supply different route values.
        /// </summary>
        static void RegisterCoupon(HttpConfiguration config)
        {
            // Catch-all for one value after api/Coupon. All other Coupon templates start with a
            // literal and have more segments, so it can come first without shadowing them.
            config.Routes.MapHttpRoute(
                name: "CouponInfo",
                routeTemplate: "api/Coupon/{CouponID}",
                defaults: new { controller = "Coupon", action = "GetCoupon" }
            );

            // Four required values after User: Phonenum, CategoryID, PageSize and PageIndex.
            config.Routes.MapHttpRoute(
                name: "CouponsOfUser",
                routeTemplate: "api/Coupon/User/{Phonenum}/{CategoryID}/{PageSize}/{PageIndex}",
                defaults: new { controller = "Coupon", action = "GetCouponByUser" }
            );
            // Phonenum and CouponTicketID are both required.
            config.Routes.MapHttpRoute(
                name: "CouponToUse",
                routeTemplate: "api/Coupon/Use/{Phonenum}/{CouponTicketID}",
                defaults: new { controller = "Coupon", action = "UseCoupon" }
            );
            // Also reaches GetCouponByUser, but supplies Phonenum and CouponID instead of a
            // category and paging, so the two URLs hand different parameters to the same action
            // name.
            config.Routes.MapHttpRoute(
                name: "CouponGetByUser",
                routeTemplate: "api/Coupon/GetByUser/{Phonenum}/{CouponID}",
                defaults: new { controller = "Coupon", action = "GetCouponByUser" }
            );
            // CategoryID comes before Phonenum here, the reverse of CouponsOfUser. Positions are
            // fixed, so clients must follow each template's order.
            config.Routes.MapHttpRoute(
                name: "CouponsForGive",
                routeTemplate: "api/Coupon/ForGive/{CategoryID}/{Phonenum}",
                defaults: new { controller = "Coupon", action = "GetCouponsForGive" }
            );
        }

        /// <summary>
        /// Adds the sale order routes. The only catch-all is {SaleOrderID}, with one value after
        /// api/Sale, and every other template has a literal plus at least one value.
        /// </summary>
        static void RegisterSale(HttpConfiguration config)
        {
            // Only Phonenum is in the path, so the items of the order must come from the request
            // itself.
            config.Routes.MapHttpRoute(
                name: "PlaceSaleOrder",
                routeTemplate: "api/Sale/Place/{Phonenum}",
                defaults: new { controller = "Sale", action = "Place" }
            );
            // Catch-all for one value after api/Sale.
            config.Routes.MapHttpRoute(
                name: "SaleInfo",
                routeTemplate: "api/Sale/{SaleOrderID}",
                defaults: new { controller = "Sale", action = "GetSaleOrder" }
            );
            // Full history, paged, keyed by Phonenum; the two filtered histories below use the
            // same layout.
            config.Routes.MapHttpRoute(
               name: "SaleHistory",
               routeTemplate: "api/Sale/History/{Phonenum}/{PageSize}/{PageIndex}",
               defaults: new { controller = "Sale", action = "History" }
            );
            // Same layout as History; only the literal picks HistoryForComplete.
            config.Routes.MapHttpRoute(
                name: "SaleHistoryForComplete",
                routeTemplate: "api/Sale/HistoryForComplete/{Phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "Sale", action = "HistoryForComplete" }
            );
            // Same layout again; the literal picks HistoryForNotComplete.
            config.Routes.MapHttpRoute(
                name: "SaleHistoryForNotComplete",
                routeTemplate: "api/Sale/HistoryForNotComplete/{Phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "Sale", action = "HistoryForNotComplete" }
            );
            // A single SaleOrderID after the ReturnSaleOrder literal.
            config.Routes.MapHttpRoute(
                name: "ReturnSaleOrder",
                routeTemplate: "api/Sale/ReturnSaleOrder/{SaleOrderID}",
                defaults: new { controller = "Sale", action = "ReturnSaleOrder" }
            );
            // UserPhone and Status are both required; unlike the User repair order route, Status
            // has no default.
            config.Routes.MapHttpRoute(
                name: "SaleOrdersOfUser",
                routeTemplate: "api/Sale/OrdersOfUser/{UserPhone}/{Status}",
                defaults: new { controller = "Sale", action = "GetSaleOrdersByUser" }
            );
        }

        /// <summary>
        /// Adds the reference data routes. All templates except Community and TradeArea are made
        /// only of literals; those two need a CityID.
        /// </summary>
        static void RegisterStaticData(HttpConfiguration config)
        {
            // CityID is required, so api/StaticData/Community alone does not match.
            config.Routes.MapHttpRoute(
                name: "CommunityList",
                routeTemplate: "api/StaticData/Community/{CityID}",
                defaults: new { controller = "StaticData", action = "GetCommunities" }
            );
            // Made only of literals; no values in the path.
            config.Routes.MapHttpRoute(
                name: "CityList",
                routeTemplate: "api/StaticData/City",
                defaults: new { controller = "StaticData", action = "GetCities" }
            );
            // Like Community, one required CityID.
            config.Routes.MapHttpRoute(
                name: "TradeAreaList",
                routeTemplate: "api/StaticData/TradeArea/{CityID}",
                defaults: new { controller = "StaticData", action = "GetTradeAreas" }
            );
            // Made only of literals, as are the remaining routes here except TradeArea.
            config.Routes.MapHttpRoute(
                name: "ServiceTypeList",
                routeTemplate: "api/StaticData/ServiceType",
                defaults: new { controller = "StaticData", action = "GetServiceTypes" }
            );
            // Made only of literals, reaching GetWorkTypes.
            config.Routes.MapHttpRoute(
                name: "WorkTypeList",
                routeTemplate: "api/StaticData/WorkType",
                defaults: new { controller = "StaticData", action = "GetWorkTypes" }
            );
            // The route name starts with Static so that it stays unique beside the other ware
            // routes; the path is made only of literals.
            config.Routes.MapHttpRoute(
                name: "StaticWareTypeList",
                routeTemplate: "api/StaticData/WareType",
                defaults: new { controller = "StaticData", action = "GetWareTypes" }
            );
            // The Forum and CraftForum literals are separate paths to separate actions.
            config.Routes.MapHttpRoute(
                name: "StatiForumList",
                routeTemplate: "api/StaticData/Forum",
                defaults: new { controller = "StaticData", action = "GetForums" }
            );
            // Counterpart of the Forum route, reaching GetCraftForums.
            config.Routes.MapHttpRoute(
                name: "StatiCraftForumList",
                routeTemplate: "api/StaticData/CraftForum",
                defaults: new { controller = "StaticData", action = "GetCraftForums" }
            );
            // Made only of literals, reaching GetVersion.
            config.Routes.MapHttpRoute(
                name: "StaticDataVersion",
                routeTemplate: "api/StaticData/Version",
                defaults: new { controller = "StaticData", action = "GetVersion" }
            );
            // Made only of literals, reaching GetInfoTypes.
            config.Routes.MapHttpRoute(
                name: "StaticDataInfoType",
                routeTemplate: "api/StaticData/InfoType",
                defaults: new { controller = "StaticData", action = "GetInfoTypes" }
            );
            // The URL literal is PreInfoType while the route name ends in PreType; only the
            // literal matters to clients.
            config.Routes.MapHttpRoute(
                name: "StaticDataPreType",
                routeTemplate: "api/StaticData/PreInfoType",
                defaults: new { controller = "StaticData", action = "GetPreInfoTypes" }
            );
        }

        /// <summary>
        /// Adds the BBS routes. Post, reply and agree routes take the acting Phonenum first; list
        /// and search routes end in pageSize and pageIndex.
        /// </summary>
        static void RegisterBBS(HttpConfiguration config)
        {
            // The literal is lowercase post, but matching ignores case, so api/BBS/Post reaches
            // this route too.
            config.Routes.MapHttpRoute(
                name: "BBSPost",
                routeTemplate: "api/BBS/post/{Phonenum}",
                defaults: new { controller = "BBS", action = "Post" }
            );
            // Phonenum and PostID are both required, in that order.
            config.Routes.MapHttpRoute(
                name: "BBSReply",
                routeTemplate: "api/BBS/reply/{Phonenum}/{PostID}",
                defaults: new { controller = "BBS", action = "Reply" }
            );
            // Same layout as reply; only the literal agree picks a different action.
            config.Routes.MapHttpRoute(
                name: "BBSAgree",
                routeTemplate: "api/BBS/agree/{Phonenum}/{PostID}",
                defaults: new { controller = "BBS", action = "Agree" }
            );
            // For example, api/BBS/Forum/2/7/20/0 gives ForumID 2, CommunityID 7, pageSize 20 and
            // pageIndex 0; all four are required.
            config.Routes.MapHttpRoute(
                name: "BBSForum",
                routeTemplate: "api/BBS/Forum/{ForumID}/{CommunityID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "BBS", action = "GetPosts" }
            );
            // Paged replies for one PostID.
            config.Routes.MapHttpRoute(
                name: "BBSReplys",
                routeTemplate: "api/BBS/Replys/{PostID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "BBS", action = "GetReplys" }
            );
            // A single PostID after the Detail literal.
            config.Routes.MapHttpRoute(
                name: "BBSPostDetail",
                routeTemplate: "api/BBS/Detail/{PostID}",
                defaults: new { controller = "BBS", action = "GetPost" }
            );

            // Keyword is the first value, so it is a single path segment and cannot contain a
            // slash.
            config.Routes.MapHttpRoute(
                name: "BBSSearch",
                routeTemplate: "api/BBS/Search/{Keyword}/{CommunityID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "BBS", action = "Search" }
            );

            // CommunityID and Count are both required.
            config.Routes.MapHttpRoute(
                name: "BBSRecommended",
                routeTemplate: "api/BBS/Recommended/{CommunityID}/{Count}",
                defaults: new { controller = "BBS", action = "GetRecommended" }
            );
        }

        /// <summary>
        /// Adds the CraftBBS routes, which mirror the BBS ones with different prefixes and route
        /// names.
        /// </summary>
        static void RegisterCraftBBS(HttpConfiguration config)
        {
            // Same shape as the BBS post route.
            config.Routes.MapHttpRoute(
                name: "CraftBBSPost",
                routeTemplate: "api/CraftBBS/post/{Phonenum}",
                defaults: new { controller = "CraftBBS", action = "Post" }
            );
            // Same shape as the BBS reply route.
            config.Routes.MapHttpRoute(
                name: "CraftBBSReply",
                routeTemplate: "api/CraftBBS/reply/{Phonenum}/{PostID}",
                defaults: new { controller = "CraftBBS", action = "Reply" }
            );
            // Same shape as the BBS agree route.
            config.Routes.MapHttpRoute(
                name: "CraftBBSAgree",
                routeTemplate: "api/CraftBBS/agree/{Phonenum}/{PostID}",
                defaults: new { controller = "CraftBBS", action = "Agree" }
            );
            // Unlike the BBS Forum route there is no CommunityID, so three values follow Forum.
            config.Routes.MapHttpRoute(
                name: "CraftBBSForum",
                routeTemplate: "api/CraftBBS/Forum/{ForumID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "CraftBBS", action = "GetPosts" }
            );
            // Same paging layout as the BBS replies.
            config.Routes.MapHttpRoute(
                name: "CraftBBSReplys",
                routeTemplate: "api/CraftBBS/Replys/{PostID}/{pageSize}/{pageIndex}",
                defaults: new { controller = "CraftBBS", action = "GetReplys" }
            );
            // A single PostID after the Detail literal.
            config.Routes.MapHttpRoute(
                name: "CraftBBSPostDetail",
                routeTemplate: "api/CraftBBS/Detail/{PostID}",
                defaults: new { controller = "CraftBBS", action = "GetPost" }
            );

            // Search without a CommunityID: Keyword, pageSize and pageIndex.
            config.Routes.MapHttpRoute(
                name: "CraftBBSSearch",
                routeTemplate: "api/CraftBBS/Search/{Keyword}/{pageSize}/{pageIndex}",
                defaults: new { controller = "CraftBBS", action = "Search" }
            );

            // Only a Count; there is no CommunityID segment here.
            config.Routes.MapHttpRoute(
                name: "CraftBBSRecommended",
                routeTemplate: "api/CraftBBS/Recommended/{Count}",
                defaults: new { controller = "CraftBBS", action = "GetRecommended" }
            );
        }

        /// <summary>
        /// The largest group. UserInfo's api/User/{phonenum} matches any single value after
        /// api/User. The routes made only of literals with that segment count, PointRules and
        /// RegForQQ, must stay above it, as they are now.
        /// </summary>
        static void RegisterUser(HttpConfiguration config)
        {
            // Paged payment history keyed by phonenum.
            config.Routes.MapHttpRoute(
                name: "UserPaymentHistory",
                routeTemplate: "api/User/PaymentHistory/{phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "User", action = "GetPaymentHistory" }
            );
            // Phonenum and CommunityID are both required.
            config.Routes.MapHttpRoute(
                name: "UserGetChatInfo",
                routeTemplate: "api/User/ChatInfo/{Phonenum}/{CommunityID}",
                defaults: new { controller = "User", action = "GetChatInfo" }
            );
            // Made only of literals and added before UserInfo. Added after it, the word PointRules
            // would be bound as a phonenum.
            config.Routes.MapHttpRoute(
                name: "UserPointRules",
                routeTemplate: "api/User/PointRules",
                defaults: new { controller = "User", action = "GetPointRules" }
            );
            // status has a default of -1 instead of being optional. So api/User/RepairOrders/p
            // still matches, and GetRepairOrders receives status -1 as a route value. A URL that
            // includes a status passes that value instead.
            config.Routes.MapHttpRoute(
                name: "UserGetRepairOrders",
                routeTemplate: "api/User/RepairOrders/{Phonenum}/{status}",
                defaults: new { controller = "User", action = "GetRepairOrders", status=-1 }
            );
            // A single ServiceTypeID after the GetMerchant literal.
            config.Routes.MapHttpRoute(
                name: "UserGetMerchant",
                routeTemplate: "api/User/GetMerchant/{ServiceTypeID}",
                defaults: new { controller = "User", action = "GetMerchant" }
            );
            // A single WorkTypeID after the GetCraftmem literal.
            config.Routes.MapHttpRoute(
                name: "UserGetCraftmem",
                routeTemplate: "api/User/GetCraftmem/{WorkTypeID}",
                defaults: new { controller = "User", action = "GetCraftmem" }
            );
            // UnfavourStore and FavourStore share one layout; only the literal picks the action.
            config.Routes.MapHttpRoute(
                name: "UserUnfavourStore",
                routeTemplate: "api/User/UnfavourStore/{Phonenum}/{StoreID}",
                defaults: new { controller = "User", action = "UnfavourStore" }
            );
            // Phonenum and StoreID are both required, in that order.
            config.Routes.MapHttpRoute(
                name: "UserFavourStore",
                routeTemplate: "api/User/FavourStore/{Phonenum}/{StoreID}",
                defaults: new { controller = "User", action = "FavourStore" }
            );
            // The literal favourStores differs from FavourStore only by its final s. That is
            // enough because the segment counts also differ.
            config.Routes.MapHttpRoute(
                name: "UserFavouriteStores",
                routeTemplate: "api/User/favourStores/{Phonenum}",
                defaults: new { controller = "User", action = "GetFavouriteStores" }
            );

            // phonenum and IdenCode are both required path values.
            config.Routes.MapHttpRoute(
                name: "UserRegister",
                routeTemplate: "api/User/Reg/{phonenum}/{IdenCode}",
                defaults: new { controller = "User", action = "Register" }
            );
            // Made only of literals and added before UserInfo, so RegForQQ is never bound as a
            // phone number.
            config.Routes.MapHttpRoute(
                name: "UserRegisterForQQ",
                routeTemplate: "api/User/RegForQQ",
                defaults: new { controller = "User", action = "RegisterForQQ" }
            );
            // phonenum, IdenCode and PhoneType are all required.
            config.Routes.MapHttpRoute(
                name: "UserLogin",
                routeTemplate: "api/User/Login/{phonenum}/{IdenCode}/{PhoneType}",
                defaults: new { controller = "User", action = "Login" }
            );
            // openid and PhoneType are both required.
            config.Routes.MapHttpRoute(
                name: "UserLoginByQQ",
                routeTemplate: "api/User/LoginByQQ/{openid}/{PhoneType}",
                defaults: new { controller = "User", action = "LoginByQQ" }
            );
            // A single phonenum after the Logout literal.
            config.Routes.MapHttpRoute(
                name: "UserLogout",
                routeTemplate: "api/User/Logout/{phonenum}",
                defaults: new { controller = "User", action = "Logout" }
            );
            // Catch-all: any single value after api/User that no earlier route took ends up here
            // as phonenum.
            config.Routes.MapHttpRoute(
                name: "UserInfo",
                routeTemplate: "api/User/{phonenum}",
                defaults: new { controller = "User", action = "GetUser" }
            );
            // item and value are free-text path segments, so the field to change is named in the
            // URL. Both are required, and neither may contain a slash.
            config.Routes.MapHttpRoute(
                name: "UserModify",
                routeTemplate: "api/User/Update/{phonenum}/{item}/{value}",
                defaults: new { controller = "User", action = "Update" }
            );
            // A single phonenum after the Sign literal.
            config.Routes.MapHttpRoute(
                name: "UserSign",
                routeTemplate: "api/User/Sign/{phonenum}",
                defaults: new { controller = "User", action = "Sign" }
            );
            // Takes OrderID before phonenum, the reverse of most User routes.
            config.Routes.MapHttpRoute(
                name: "UserDealRepair",
                routeTemplate: "api/User/RepairDeal/{OrderID}/{phonenum}",
                defaults: new { controller = "User", action = "RepairDeal" }
            );
            // Only the phone is in the path, so any password data must come from elsewhere in the
            // request.
            config.Routes.MapHttpRoute(
                name: "UserChangePwd",
                routeTemplate: "api/User/ChangePwd/{Phonenum}",
                defaults: new { controller = "User", action = "ChangePwd" }
            );
            // A single phonenum after the GetStores literal.
            config.Routes.MapHttpRoute(
                name: "UserGetStores",
                routeTemplate: "api/User/GetStores/{phonenum}",
                defaults: new { controller = "User", action = "GetStores" }
            );
            // The URL literal FinishRepair maps to the action RepairFinished; the Preorder and
            // Sale routes below follow the same reversed naming.
            config.Routes.MapHttpRoute(
                name: "UserFinishRepair",
                routeTemplate: "api/User/FinishRepair/{RepairOrderID}",
                defaults: new { controller = "User", action = "RepairFinished" }
            );
            // FinishPreorder reaches PreorderFinished with one PreorderID.
            config.Routes.MapHttpRoute(
                name: "UserFinishPreorder",
                routeTemplate: "api/User/FinishPreorder/{PreorderID}",
                defaults: new { controller = "User", action = "PreorderFinished" }
            );
            // FinishSale reaches SaleFinished with one SaleOrderID.
            config.Routes.MapHttpRoute(
                name: "UserFinishSale",
                routeTemplate: "api/User/FinishSale/{SaleOrderID}",
                defaults: new { controller = "User", action = "SaleFinished" }
            );

            // The literal SearchAll maps to SearchMerchantAndWare; Keyword and Count are both
            // required.
            config.Routes.MapHttpRoute(
                name: "UserSearchForAll",
                routeTemplate: "api/User/SearchAll/{Keyword}/{Count}",
                defaults: new { controller = "User", action = "SearchMerchantAndWare" }
            );

            // The ware favourites mirror the store ones: UnfavourWare and FavourWare share one
            // layout.
            config.Routes.MapHttpRoute(
                name: "UserUnfavourWare",
                routeTemplate: "api/User/UnfavourWare/{Phonenum}/{WareID}",
                defaults: new { controller = "User", action = "UnfavourWare" }
            );
            // Phonenum and WareID are both required, in that order.
            config.Routes.MapHttpRoute(
                name: "UserFavourWare",
                routeTemplate: "api/User/FavourWare/{Phonenum}/{WareID}",
                defaults: new { controller = "User", action = "FavourWare" }
            );
            // As with stores, the plural literal plus a shorter template keeps this apart from
            // FavourWare.
            config.Routes.MapHttpRoute(
                name: "UserFavouriteWares",
                routeTemplate: "api/User/favourWares/{Phonenum}",
                defaults: new { controller = "User", action = "GetFavouriteWares" }
            );
        }

        /// <summary>
        /// Adds the merchant routes. Only the {phonenum} catch-all has one value after
        /// api/Merchant, so the literal routes cannot be shadowed by it.
        /// </summary>
        static void RegisterMerchant(HttpConfiguration config)
        {
            // Keyword and ServiceTypeID are both required.
            config.Routes.MapHttpRoute(
                name: "MerchantSearching",
                routeTemplate: "api/Merchant/Search/{Keyword}/{ServiceTypeID}",
                defaults: new { controller = "Merchant", action = "SearchMerchant" }
            );
            // phonenum, nickname and servicetypeid are all required path values.
            config.Routes.MapHttpRoute(
                name: "MerchantRegister",
                routeTemplate: "api/Merchant/Reg/{phonenum}/{nickname}/{servicetypeid}",
                defaults: new { controller = "Merchant", action = "Register" }
            );
            // Unlike the User and Craftman login routes, there is no code segment: only phonenum
            // and PhoneType.
            config.Routes.MapHttpRoute(
                name: "MerchantLogin",
                routeTemplate: "api/Merchant/Login/{phonenum}/{PhoneType}",
                defaults: new { controller = "Merchant", action = "Login" }
            );
            // A single phonenum after the Logout literal.
            config.Routes.MapHttpRoute(
                name: "MerchantLogout",
                routeTemplate: "api/Merchant/Logout/{phonenum}",
                defaults: new { controller = "Merchant", action = "Logout" }
            );
            // Catch-all for one value after api/Merchant.
            config.Routes.MapHttpRoute(
                name: "MerchantInfo",
                routeTemplate: "api/Merchant/{phonenum}",
                defaults: new { controller = "Merchant", action = "GetMerchant" }
            );
            // Same free-text item and value layout as the user update route.
            config.Routes.MapHttpRoute(
                name: "MerchantModify",
                routeTemplate: "api/Merchant/Update/{phonenum}/{item}/{value}",
                defaults: new { controller = "Merchant", action = "Update" }
            );
            // EnablePreorder and DisablePreorder share one layout; only the literal picks the
            // action.
            config.Routes.MapHttpRoute(
                name: "MerchantEnablePreorder",
                routeTemplate: "api/Merchant/EnablePreorder/{phonenum}",
                defaults: new { controller = "Merchant", action = "EnablePreorder" }
            );
            // Counterpart of EnablePreorder, reaching DisablePreorder.
            config.Routes.MapHttpRoute(
                name: "MerchantDisablePreorder",
                routeTemplate: "api/Merchant/DisablePreorder/{phonenum}",
                defaults: new { controller = "Merchant", action = "DisablePreorder" }
            );
            // GetPreorder takes only a phone, while GetPreorderByPage below is a separate action
            // with paging.
            config.Routes.MapHttpRoute(
                name: "MerchantGetPreorder",
                routeTemplate: "api/Merchant/GetPreorder/{phonenum}",
                defaults: new { controller = "Merchant", action = "GetPreorder" }
            );
            // phonenum, PageSize and PageIndex are all required.
            config.Routes.MapHttpRoute(
                name: "MerchantGetPreorderByPage",
                routeTemplate: "api/Merchant/GetPreorderByPage/{phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "Merchant", action = "GetPreorderByPage" }
            );
            // phonenum and PreorderID are both required, in that order.
            config.Routes.MapHttpRoute(
                name: "MerchantAcceptPreorder",
                routeTemplate: "api/Merchant/AcceptPreorder/{phonenum}/{PreorderID}",
                defaults: new { controller = "Merchant", action = "AcceptPreorder" }
            );
            // Only the phone is in the path, as in the other ChangePwd routes.
            config.Routes.MapHttpRoute(
                name: "MerchantChangePwd",
                routeTemplate: "api/Merchant/ChangePwd/{Phonenum}",
                defaults: new { controller = "Merchant", action = "ChangePwd" }
            );
        }

        /// <summary>
        /// Adds the craftman routes. Reg is made only of literals and is added before the
        /// {phonenum} catch-all. ByID has a literal plus a value, so it has one segment more and
        /// never collides with the catch-all.
        /// </summary>
        static void RegisterCraftman(HttpConfiguration config)
        {
            // Paged payment history, same layout as the User route.
            config.Routes.MapHttpRoute(
                name: "CraftmanPaymentHistory",
                routeTemplate: "api/Craftman/PaymentHistory/{phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "Craftman", action = "GetPaymentHistory" }
            );
            // Takes no path values, so registration data comes from the body or query string. User
            // registration, by contrast, takes phonenum and IdenCode in the path.
            config.Routes.MapHttpRoute(
                name: "CraftmanRegister",
                routeTemplate: "api/Craftman/Reg",
                defaults: new { controller = "Craftman", action = "Register" }
            );
            // phonenum, idencode and PhoneType are all required.
            config.Routes.MapHttpRoute(
                name: "CraftmanLogin",
                routeTemplate: "api/Craftman/Login/{phonenum}/{idencode}/{PhoneType}",
                defaults: new { controller = "Craftman", action = "Login" }
            );
            // A single phonenum after the Logout literal.
            config.Routes.MapHttpRoute(
                name: "CraftmanLogout",
                routeTemplate: "api/Craftman/Logout/{phonenum}",
                defaults: new { controller = "Craftman", action = "Logout" }
            );
            // Catch-all for one value after api/Craftman. It comes after Reg so that the word Reg
            // is never bound as a phone number.
            config.Routes.MapHttpRoute(
                name: "CraftmanInfo",
                routeTemplate: "api/Craftman/{phonenum}",
                defaults: new { controller = "Craftman", action = "GetCraftman" }
            );
            // A single ID after the ByID literal.
            config.Routes.MapHttpRoute(
                name: "CraftmanInfoByID",
                routeTemplate: "api/Craftman/ByID/{ID}",
                defaults: new { controller = "Craftman", action = "GetCraftmanByID" }
            );
            // Same free-text item and value layout as the user update route.
            config.Routes.MapHttpRoute(
                name: "CraftmanModify",
                routeTemplate: "api/Craftman/Update/{phonenum}/{item}/{value}",
                defaults: new { controller = "Craftman", action = "Update" }
            );
            // Like Update but without a value segment, so only item is in the path.
            config.Routes.MapHttpRoute(
                name: "CraftmanUpdateBrief",
                routeTemplate: "api/Craftman/UpdateBrief/{phonenum}/{item}",
                defaults: new { controller = "Craftman", action = "UpdateBrief" }
            );
            // StartWork and StopWork share one layout; only the literal picks the action.
            config.Routes.MapHttpRoute(
                name: "CraftmanStartWork",
                routeTemplate: "api/Craftman/StartWork/{phonenum}",
                defaults: new { controller = "Craftman", action = "StartWork" }
            );
            // Counterpart of StartWork, reaching StopWork.
            config.Routes.MapHttpRoute(
                name: "CraftmanStopWork",
                routeTemplate: "api/Craftman/StopWork/{phonenum}",
                defaults: new { controller = "Craftman", action = "StopWork" }
            );
            // The literal CollectOrder maps to GetNearOrders; the paged variant below maps to
            // GetNearOrdersByPage.
            config.Routes.MapHttpRoute(
                name: "CraftmanCollectOrder",
                routeTemplate: "api/Craftman/CollectOrder/{phonenum}",
                defaults: new { controller = "Craftman", action = "GetNearOrders" }
            );
            // phonenum, PageSize and PageIndex are all required.
            config.Routes.MapHttpRoute(
                name: "CraftmanCollectOrderByPage",
                routeTemplate: "api/Craftman/CollectOrderByPage/{phonenum}/{PageSize}/{PageIndex}",
                defaults: new { controller = "Craftman", action = "GetNearOrdersByPage" }
            );

            // phonenum and OrderID are both required, in that order.
            config.Routes.MapHttpRoute(
                name: "CraftmanApplyOrder",
                routeTemplate: "api/Craftman/Apply/{phonenum}/{OrderID}",
                defaults: new { controller = "Craftman", action = "ApplyOrder" }
            );

            // Same layout as Apply; the literal QueryResult picks a different action.
            config.Routes.MapHttpRoute(
                name: "CraftmanQueryResult",
                routeTemplate: "api/Craftman/QueryResult/{phonenum}/{OrderID}",
                defaults: new { controller = "Craftman", action = "QueryResult" }
            );

            // Only the phone is in the path, as in the other ChangePwd routes.
            config.Routes.MapHttpRoute(
                name: "CraftmanChangePwd",
                routeTemplate: "api/Craftman/ChangePwd/{Phonenum}",
                defaults: new { controller = "Craftman", action = "ChangePwd" }
            );

            // PayBy is a path value, so the payment channel is chosen per request even though the
            // route name mentions one channel. SumCent follows Phonenum, and all three values are
            // required.
            config.Routes.MapHttpRoute(
                name: "CraftmanPayByWeixin",
                routeTemplate: "api/Craftman/Pay/{PayBy}/{Phonenum}/{SumCent}",
                defaults: new { controller = "Craftman", action = "Pay" }
            );

            // YesOrNo is a required third value with no constraint, so any text there matches the
            // route.
            config.Routes.MapHttpRoute(
                name: "CraftmanAcceptOrder",
                routeTemplate: "api/Craftman/AcceptOrder/{phonenum}/{OrderID}/{YesOrNo}",
                defaults: new { controller = "Craftman", action = "AcceptOrder" }
            );

            // Keyed by RepairOrderID alone; no craftman phone is in the path.
            config.Routes.MapHttpRoute(
                name: "CraftmanFinishRepairOrder",
                routeTemplate: "api/Craftman/FinishOrder/{RepairOrderID}",
                defaults: new { controller = "Craftman", action = "FinishRepairOrder" }
            );

            // A single phonenum after the ApplyOrders literal.
            config.Routes.MapHttpRoute(
               name: "CraftmanApplyOrders",
               routeTemplate: "api/Craftman/ApplyOrders/{phonenum}",
               defaults: new { controller = "Craftman", action = "GetApplyOrders" }
           );
        }
    }
}
