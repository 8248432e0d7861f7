/*
 * Handles payments for a Web API app: clients store pending Payment records and ask for signed
 * WeChat Pay preorders, and Alipay and WeChat Pay post back to the Notify actions, which verify
 * the signature, mark a Payment finished and credit a sale order, repair order, user balance or
 * craftman. Charges and repair payments run in three steps: a Make* action saves an unfinished
 * Payment, a Query*Preorder action signs a WeChat unified order that names its PaymentID, and the
 * matching Notify action finds that Payment again and finishes it once. Sale-order notifications
 * instead create the Payment themselves. Every preorder and WeChat notify switches the static
 * PayConfig under PayConfigLock. Every notify action writes its reply text straight to the HTTP
 * response and ends with EndResponse.
 */
using CommunityBackend.Models;
using CommunityBackend.Tool;
using Com.Alipay;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web;
using WeiPay;


namespace CommunityBackend.Controllers
{
    /// <summary>
    /// Actions keep no instance state of their own. What they share is the static PayConfig and
    /// RequestHandler members, guarded by PayConfigLock, and the database, reached through a new
    /// CommunityEntities in each action and disposed by its using block.
    /// </summary>
    public class PayController : ApiController
    {
        /// <summary>
        /// PayConfig and RequestHandler's TimeStamp and NonceStr are shared by all requests: a request
        /// switches, signs and answers with them while it holds this lock.
        /// </summary>
        private static readonly object PayConfigLock = new object();

        /// <summary>
        /// Alipay's trade statuses of a paid trade; any other status credits nothing.
        /// </summary>
        private static bool IsPaid(string trade_status)
        {
            // The comparison is exact and case-sensitive. Any other status, null included, is
            // false, so an Alipay notification with such a status leaves the Payment as it is
            // while still being answered success.
            return trade_status == "TRADE_SUCCESS" || trade_status == "TRADE_FINISHED";
        }

        /// <summary>
        ///支付信息，通过销售单ID
        /// </summary>
        [HttpGet]
        public object QueryPaymentForSale(int SaleOrderID)
        {
            // There are two catch levels: a QuameRioException keeps its own error code and
            // message, and any other failure becomes code 0 with the exception's message. The
            // specific catch has to stay first for the general one to compile after it.
            try
            {
                using (var context = new CommunityEntities())
                {
                    // Sale-order Payments come into being through the sale notifications below, so
                    // until one of them has run there is no paid record for this order to return.
                    var payment = context.GetPaymentBySaleOrderID(SaleOrderID);
                    // Code 1 with "成功" is the success envelope that every JSON action in this
                    // controller uses.
                    return new ReturnJSon<int, string, Payment>(1, "成功", payment);
                }
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg<int, string>(0, e.Message);
            }
        }
        /// <summary>
        /// 支付宝支付，通知销售收款。这个不发json结果。具体看支付宝文档
        /// </summary>
        [HttpPost]
        public void NotifySaleOrderPaidByAlipay()
        {
            // Web API exposes the classic HttpContextBase under the MS_HttpContext property when
            // hosted on System.Web. Both the Alipay form fields read here and the plain-text reply
            // go through this context.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            HttpRequestBase request = context.Request;

            // The SortedDictionary keeps every posted field, sign and notify_id included, ordered
            // by key with the default string comparer, and Verify receives it in that form.
            SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
            foreach (string k in context.Request.Form.AllKeys)
            {
                // This copy runs before the try, so an exception while copying is not answered
                // with fail and does not reach EndResponse.
                sPara.Add(k, request.Form[k]);
            }
            try
            {
                Notify aliNotify = new Notify();
                // Only when Verify returns true is the database read or written. A false result is
                // answered fail, and nothing changes.
                if (aliNotify.Verify(sPara, request.Form["notify_id"], request.Form["sign"]))//验证
                {
                    // For sale orders, out_trade_no is the SaleOrderID as plain digits, e.g. "42".
                    // int.Parse throws on anything else, and the catch then answers fail.
                    string out_trade_no = request.Form["out_trade_no"];
                    //商户订单SaleOrderID号
                    string trade_no = request.Form["trade_no"];
                    //支付宝交易号
                    string trade_status = request.Form["trade_status"];
                    //交易状态
                    using (var cContext = new CommunityEntities())
                    {
                        var Payment = cContext.GetPaymentBySaleOrderID(int.Parse(out_trade_no));
                        // The existence of a Payment is the paid marker for a sale order. The
                        // first paid notification creates it, and a repeat for the same order
                        // finds it and changes nothing, yet is still answered success.
                        if (Payment == null && IsPaid(trade_status))
                        {
                            var saleOrder = cContext.GetSaleOrder(int.Parse(out_trade_no));
                            // The new Payment, the sale order's paid state and the Finished flag
                            // all go to the database in the single SaveChanges below, so either
                            // all of them are stored or none are.
                            Payment = Payment.CreatePayment(saleOrder, PayMethod.Alipay);
                            saleOrder.ChangeToPaid();
                            Payment.Finished = true;
                            cContext.Payments.Add(Payment);
                            cContext.SaveChanges();
                        }
                    }

                    // Success is written whenever the signature verified and no exception
                    // occurred, including when the status was not a paid one or the Payment
                    // already existed.
                    context.Response.Write("success");
                    LogUtil.WriteLog("通知成功");
                }
                else
                {
                    // Fail here means the signature check rejected the fields. The database has
                    // not been touched.
                    context.Response.Write("fail");
                    LogUtil.WriteLog("参数验证失败");
                }
            }
            catch (Exception ex)
            {
                // An exception from parsing, lookup or saving is answered fail and logged with its
                // message only. Any change not yet saved is dropped when the context is disposed.
                context.Response.Write("fail");
                WeiPay.LogUtil.WriteLog("出现异常:" + ex.Message);

            }
            // This runs after the try/catch on every path, so the exception it throws is never
            // caught by the handler above.
            EndResponse();


        }
        /// <summary>
        /// 微信端支付销售订单
        /// 用微信统一支付订单
        /// </summary>
        [HttpGet]
        public object QueryWXSOPreorder(int SaleOrderID)
        {
            // packageReqHandler is new for each request, but the TimeStamp and NonceStr it works
            // with are static members of RequestHandler.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            //po 订单号，总是唯一的
            RequestHandler packageReqHandler = new RequestHandler(context);
            try
            {
                // The lock covers the whole using block, the return included. So the config
                // switch, the parameter building, the remote unified-order call and the reading of
                // the shared statics for the reply all see this request's values. Other preorders
                // and the key lookups of the notify actions wait meanwhile.
                lock (PayConfigLock)
                using (var cContext = new CommunityEntities())
                {
                    // The sale order is read before the config switch, so a failed lookup leaves
                    // PayConfig untouched.
                    var so = cContext.GetSaleOrder(SaleOrderID);
                    // Sale orders are charged under the user config, and NotifySaleOrderPaidByWX
                    // switches to the same config to check the signature. The two have to stay
                    // paired, or the notification fails its signature check.
                    PayConfig.ChangeToUserConfig();
                    // A fresh TimeStamp and NonceStr are made for each preorder. They are read
                    // again when the reply object is built, which is why the lock is held until
                    // the return.
                    RequestHandler.TimeStamp = WeiPay.TenpayUtil.getTimestamp();
                    RequestHandler.NonceStr = WeiPay.TenpayUtil.getNoncestr();
                    //设置package订单参数 具体参数列表请参考官方pdf文档，请勿随意设置
                    packageReqHandler.setParameter("appid", PayConfig.AppId);  //公众账号ID
                    packageReqHandler.setParameter("mch_id", PayConfig.MchId);  //商户号
                    // The package gets the lowercased nonce, while nonceStr in the reply carries
                    // the value as generated.
                    packageReqHandler.setParameter("nonce_str", RequestHandler.NonceStr.ToLower());    //随机字符串，丌长于 32 位
                    // The notify URL names the action that strips the SaleOrderNO- prefix.
                    // Renaming that action, or changing the prefix, needs the matching change on
                    // the other side.
                    packageReqHandler.setParameter("notify_url", PayConfig.NotifyBaseUrl + "NotifySaleOrderPaidByWX");    //接收微信支付异步通知回调地址，通知url必须为直接可讵问的url，丌能携带参数
                    packageReqHandler.setParameter("spbill_create_ip", HttpUtil.GetIP());
                    packageReqHandler.setParameter("trade_type", "APP"); //交易类型 
                    packageReqHandler.setParameter("body", so.ToString()); //商品描述
                    // For example, SaleOrderID 42 gives SaleOrderNO-42, which
                    // NotifySaleOrderPaidByWX turns back into 42.
                    packageReqHandler.setParameter("out_trade_no", "SaleOrderNO-" + so.SaleOrderID.ToString());//商户订单号
                    // 微信支付单位为分，所以呢，金额乘以100
                    packageReqHandler.setParameter("total_fee", System.Convert.ToInt32(so.Sum * (decimal)100).ToString());  //商品费用
                    // The notify actions read attach back, but none of them branches on it. The
                    // notify URL chooses the action, and the out_trade_no prefix yields the ID.
                    packageReqHandler.setParameter("attach", "SaleOrderPay");//附加数据
                    // The sign is computed after every other parameter has been set and is then
                    // added last. A parameter set below these lines would be sent without having
                    // been present when the sign was computed.
                    string sign = packageReqHandler.CreateMd5Sign("key", PayConfig.AppKey);
                    packageReqHandler.setParameter("sign", sign);	//签名
                    // The result of Dounifiedorder goes to the client as package and is also the
                    // input for paySign.
                    string reqUrl = packageReqHandler.Dounifiedorder();

                    /*返回json，包含
                    *appid  
                    * timestamp  
                    *nonceStr  
                    *package  
                    *signMethod  
                    *paySign 
                    */
                    return new ReturnJSon<int, string, object>(1, "成功",
                        new
                        {
                            appid = PayConfig.AppId,
                            timestamp = RequestHandler.TimeStamp,
                            nonceStr = RequestHandler.NonceStr,
                            package = reqUrl,
                            signMethod = "MD5",
                            paySign = packageReqHandler.CreatePaysign(reqUrl)
                        }
                    );
                }
            }
            catch (QuameRioException e)
            {
                // A QuameRioException keeps its code. Every other failure, including a null sale
                // order, becomes a ReturnMsg built from the exception.
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        /// <summary>
        /// 微信支付通知。这个不发json数据
        /// </summary>
        [HttpPost]
        public void NotifySaleOrderPaidByWX()
        {
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];
            // The handler reads the posted notification through the classic context, and its
            // parameters are what the checks below compare.
            ResponseHandler resHandler = new ResponseHandler(context);
            // The lock is held only while switching to the user config and handing AppKey to
            // resHandler. The signature check and the database work run after it is released.
            lock (PayConfigLock)
            {
                PayConfig.ChangeToUserConfig();
                resHandler.setKey(PayConfig.AppKey);
            }
            try
            {
                // isWXsign reports through sign, which is used only in the failure log.
                string sign;
                //判断签名
                if (resHandler.isWXsign(out sign))
                {
                    // Every field is read, but only return_code, result_code and out_trade_no
                    // steer the work. total_fee and err_code_des appear only in the failure log.
                    String return_code = resHandler.getParameter("return_code");       //返回状态码
                    String return_msg = resHandler.getParameter("return_msg");
                    //临时数据 暂时不使用
                    String appid = resHandler.getParameter("appid");
                    String mch_id = resHandler.getParameter("mch_id");
                    String device_info = resHandler.getParameter("device_info");
                    String nonce_str = resHandler.getParameter("nonce_str");


                    String result_code = resHandler.getParameter("result_code");   //业务结果
                    String err_code = resHandler.getParameter("err_code");
                    string err_code_des = resHandler.getParameter("err_code_des");    //错误代码描述
                    String openid = resHandler.getParameter("openid");
                    String is_subscribe = resHandler.getParameter("is_subscribe");
                    String trade_type = resHandler.getParameter("trade_type");
                    String bank_type = resHandler.getParameter("bank_type");
                    String total_fee = resHandler.getParameter("total_fee");
                    String fee_type = resHandler.getParameter("fee_type");
                    String transaction_id = resHandler.getParameter("transaction_id");
                    String out_trade_no = resHandler.getParameter("out_trade_no");   //商户订单号
                    String attach = resHandler.getParameter("attach");
                    String time_end = resHandler.getParameter("time_end");
                    // If getParameter yields null for a missing field, the Equals call on it
                    // throws, and the catch answers FAILED. An empty out_trade_no goes to the
                    // unsuccessful branch instead.
                    if (!out_trade_no.Equals("") && return_code.Equals("SUCCESS") && result_code.Equals("SUCCESS"))
                    {
                        //通知
                        out_trade_no = out_trade_no.Replace("SaleOrderNO-", "");
                        // After the prefix is stripped, SaleOrderNO-42 is 42. int.Parse throws on
                        // any other shape, and the reply is FAILED.
                        using (var cContext = new CommunityEntities())
                        {
                            var Payment = cContext.GetPaymentBySaleOrderID(int.Parse(out_trade_no));
                            // As on the Alipay sale path, an existing Payment means the order was
                            // already recorded as paid, so a repeat notification leaves everything
                            // alone. No status check is needed here, because the outer condition
                            // already required SUCCESS twice.
                            if (Payment == null)
                            {
                                var saleOrder = cContext.GetSaleOrder(int.Parse(out_trade_no));
                                Payment = Payment.CreatePayment(saleOrder, PayMethod.WeiXin);
                                saleOrder.ChangeToPaid();
                                Payment.Finished = true;
                                cContext.Payments.Add(Payment);
                                cContext.SaveChanges();
                            }
                        }
                        LogUtil.WriteLog("微信通知成功");
                        // The XML reply is written to the response only. The action itself returns
                        // nothing.
                        ResponseResultFromWeixin("SUCCESS", "OK");
                    }
                    else
                    {
                        // A signed but unsuccessful result is logged together with its fee and
                        // error description.
                        LogUtil.WriteLog("微信Notify 页面  支付失败，支付信息   total_fee= " + total_fee + "、err_code_des=" + err_code_des + "、result_code=" + result_code);
                        // This reply is the same SUCCESS/OK as for a credited payment, although
                        // nothing was written to the database.
                        ResponseResultFromWeixin("SUCCESS", "OK");
                    }
                }
                else
                {
                    LogUtil.WriteLog("Notify 页面  isWXsign= false ，错误信息：" + sign + "");
                    // FAILED is returned when the signature does not match the key of the user
                    // config read under the lock.
                    ResponseResultFromWeixin("FAILED", "Sign is false");
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog("Notify 页面  发送异常错误：" + ex.Message);
                // The exception message goes into return_msg of the reply as well as into the log.
                ResponseResultFromWeixin("FAILED", ex.Message);
            }
            // This is the last step on every path, after the XML reply has been written.
            EndResponse();
        }

        /// <summary>
        /// 请求微信支付用户钱包充值统一预支付单号
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="PaymentID"></param>
        /// <returns></returns>
        [HttpGet]
        public object QueryUserRechargePreorder(string phonenum, int PaymentID)
        {
            // The flow matches the sale-order preorder, except that the order number and amount
            // come from a Payment saved earlier by MakeUserChargePayment.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            //po 订单号，总是唯一的
            RequestHandler packageReqHandler = new RequestHandler(context);
            try
            {
                lock (PayConfigLock)
                using (CommunityEntities cContext = new CommunityEntities())
                {
                    // The user is fetched but not used below. The Payment found by PaymentID
                    // supplies the body, the number and the amount.
                    var user = cContext.GetUser(phonenum);
                    // Payments.Find returns null for an unknown ID, and the Payment.Brief read
                    // that follows then throws into the generic catch.
                    var Payment = cContext.Payments.Find(PaymentID);
                    // The user config here pairs with the user config that NotifyUserChangeByWX
                    // switches to when it checks the signature.
                    PayConfig.ChangeToUserConfig();
                    RequestHandler.TimeStamp = WeiPay.TenpayUtil.getTimestamp();
                    RequestHandler.NonceStr = WeiPay.TenpayUtil.getNoncestr();
                    //设置package订单参数 具体参数列表请参考官方pdf文档，请勿随意设置
                    packageReqHandler.setParameter("appid", PayConfig.AppId);  //公众账号ID
                    packageReqHandler.setParameter("mch_id", PayConfig.MchId);  //商户号
                    packageReqHandler.setParameter("nonce_str", RequestHandler.NonceStr.ToLower());    //随机字符串，丌长于 32 位
                    // The action named here strips UR_PaymentID- and credits the user's
                    // MoneyBalance.
                    packageReqHandler.setParameter("notify_url", PayConfig.NotifyBaseUrl + "NotifyUserChangeByWX");    //接收微信支付异步通知回调地址，通知url必须为直接可讵问的url，丌能携带参数
                    packageReqHandler.setParameter("spbill_create_ip", HttpUtil.GetIP());
                    packageReqHandler.setParameter("trade_type", "APP"); //交易类型 
                    // 商品描述
                    packageReqHandler.setParameter("body", Payment.Brief);
                    //商户订单号
                    packageReqHandler.setParameter("out_trade_no", "UR_PaymentID-" + Payment.PaymentID.ToString());
                    // The amount comes from the Payment: paysum 50 from MakeUserChargePayment
                    // becomes total_fee 5000, and NotifyUserChangeByWX divides the paid 5000 by
                    // 100, back to 50.
                    packageReqHandler.setParameter("total_fee", System.Convert.ToInt32(Payment.Sum * (decimal)100).ToString());  //商品费用
                    packageReqHandler.setParameter("attach", "UserCharge");//附加数据
                    // This is signed after all other parameters, with the AppKey of the user
                    // config switched above.
                    string sign = packageReqHandler.CreateMd5Sign("key", PayConfig.AppKey);
                    packageReqHandler.setParameter("sign", sign);	//签名
                    // The unified-order call runs while the lock is held.
                    string reqUrl = packageReqHandler.Dounifiedorder();

                    /*返回json，包含
                    *appid  
                    * timestamp  
                    *nonceStr  
                    *package  
                    *signMethod  
                    *paySign 
                    */
                    return new ReturnJSon<int, string, object>(1, "成功",
                        new
                        {
                            appid = PayConfig.AppId,
                            timestamp = RequestHandler.TimeStamp,
                            nonceStr = RequestHandler.NonceStr,
                            package = reqUrl,
                            signMethod = "MD5",
                            paySign = packageReqHandler.CreatePaysign(reqUrl)
                        }
                    );
                }
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        [HttpGet]
        public object QueryCraftmanRechargePreorder(string phonenum, int PaymentID)
        {
            // This mirrors the user recharge preorder, but under the craftman config, which
            // carries its own AppId, MchId and key.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            //po 订单号，总是唯一的
            RequestHandler packageReqHandler = new RequestHandler(context);
            try
            {
                lock (PayConfigLock)
                using (CommunityEntities cContext = new CommunityEntities())
                {
                    // The craftman is fetched but not used below. The Payment stored by
                    // MakeCraftmanChargePayment supplies the body, the number and the amount.
                    var craftman = cContext.GetCraftman(phonenum);
                    var Payment = cContext.Payments.Find(PaymentID);

                    //微信商户号不一样，
                    PayConfig.ChangeToCraftmanConfig();

                    // Because the craftman config was switched just above, AppId, MchId, AppKey
                    // and NotifyBaseUrl read below belong to the craftman account.
                    // NotifyCraftmanRechangePaidByWX switches to the same config before it checks
                    // the signature.
                    RequestHandler.TimeStamp = WeiPay.TenpayUtil.getTimestamp();
                    RequestHandler.NonceStr = WeiPay.TenpayUtil.getNoncestr();
                    //设置package订单参数 具体参数列表请参考官方pdf文档，请勿随意设置
                    packageReqHandler.setParameter("appid", PayConfig.AppId);  //公众账号ID
                    packageReqHandler.setParameter("mch_id", PayConfig.MchId);  //商户号
                    packageReqHandler.setParameter("nonce_str", RequestHandler.NonceStr.ToLower());    //随机字符串，丌长于 32 位
                    // The action named here strips CR_PaymentID- and calls Recharge on the
                    // craftman.
                    packageReqHandler.setParameter("notify_url", PayConfig.NotifyBaseUrl + "NotifyCraftmanRechangePaidByWX");    //接收微信支付异步通知回调地址，通知url必须为直接可讵问的url，丌能携带参数
                    packageReqHandler.setParameter("spbill_create_ip", HttpUtil.GetIP());
                    packageReqHandler.setParameter("trade_type", "APP"); //交易类型 
                    // 商品描述
                    packageReqHandler.setParameter("body", Payment.Brief);
                    //商户订单号
                    packageReqHandler.setParameter("out_trade_no", "CR_PaymentID-" + Payment.PaymentID.ToString());
                    // The amount in yuan becomes fen: 19.99 becomes 1999, with halves rounded to
                    // even by Convert.ToInt32.
                    packageReqHandler.setParameter("total_fee", System.Convert.ToInt32(Payment.Sum * (decimal)100).ToString());  //商品费用
                    packageReqHandler.setParameter("attach", "CraftmanCharge");//附加数据
                    // The sign uses the craftman AppKey, so a signature made under the user config
                    // would not match.
                    string sign = packageReqHandler.CreateMd5Sign("key", PayConfig.AppKey);
                    packageReqHandler.setParameter("sign", sign);	//签名
                    string reqUrl = packageReqHandler.Dounifiedorder();

                    /*返回json，包含
                    *appid  
                    * timestamp  
                    *nonceStr  
                    *package  
                    *signMethod  
                    *paySign 
                    */
                    return new ReturnJSon<int, string, object>(1, "成功",
                        new
                        {
                            appid = PayConfig.AppId,
                            timestamp = RequestHandler.TimeStamp,
                            nonceStr = RequestHandler.NonceStr,
                            package = reqUrl,
                            signMethod = "MD5",
                            paySign = packageReqHandler.CreatePaysign(reqUrl)
                        }
                    );
                }
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        [HttpGet]
        public object QueryRepairOrderMarginPreorder(int RepairOrderID, int PaymentID)
        {
            // This builds a WeChat preorder for a repair payment whose Payment record was made by
            // MakeRepairMarginPayment.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            //po 订单号，总是唯一的
            RequestHandler packageReqHandler = new RequestHandler(context);
            try
            {
                lock (PayConfigLock)
                using (var cContext = new CommunityEntities())
                {
                    // The repair order and the Payment are looked up separately. The amount is
                    // taken from ro.Sum, while the body and the order number come from the Payment
                    // and from the PaymentID argument.
                    var ro = cContext.GetRepairOrder(RepairOrderID);
                    // An unknown PaymentID gives null here, and reading Payment.Brief below then
                    // throws into the generic catch.
                    var Payment = cContext.Payments.Find(PaymentID);

                    // The user config pairs with NotifyRepairMarginByWeiXin, which switches to it
                    // for the signature check.
                    PayConfig.ChangeToUserConfig();
                    RequestHandler.TimeStamp = WeiPay.TenpayUtil.getTimestamp();
                    RequestHandler.NonceStr = WeiPay.TenpayUtil.getNoncestr();
                    //设置package订单参数 具体参数列表请参考官方pdf文档，请勿随意设置
                    packageReqHandler.setParameter("appid", PayConfig.AppId);  //公众账号ID
                    packageReqHandler.setParameter("mch_id", PayConfig.MchId);  //商户号
                    packageReqHandler.setParameter("nonce_str", RequestHandler.NonceStr.ToLower());    //随机字符串，丌长于 32 位
                    // The action named here strips RO_PaymentID- and finishes the Payment.
                    packageReqHandler.setParameter("notify_url", PayConfig.NotifyBaseUrl + "NotifyRepairMarginByWeiXin");    //接收微信支付异步通知回调地址，通知url必须为直接可讵问的url，丌能携带参数
                    packageReqHandler.setParameter("spbill_create_ip", HttpUtil.GetIP());
                    packageReqHandler.setParameter("trade_type", "APP"); //交易类型 
                    // 商品描述
                    packageReqHandler.setParameter("body", Payment.Brief);
                    //商户订单号
                    packageReqHandler.setParameter("out_trade_no", "RO_PaymentID-" + PaymentID.ToString());
                    // MakeRepairMarginPayment sets ro.Sum to paysum, so for a Payment made there
                    // the amount equals that sum: 80.5 becomes 8050.
                    packageReqHandler.setParameter("total_fee", System.Convert.ToInt32(ro.Sum * (decimal)100).ToString());  //商品费用
                    packageReqHandler.setParameter("attach", "RepairOrderMargin");//附加数据
                    string sign = packageReqHandler.CreateMd5Sign("key", PayConfig.AppKey);
                    packageReqHandler.setParameter("sign", sign);	//签名
                    // The remote call is made while the lock is held, like the other preorders.
                    string reqUrl = packageReqHandler.Dounifiedorder();

                    /*返回json，包含
                    *appid  
                    * timestamp  
                    *nonceStr  
                    *package  
                    *signMethod  
                    *paySign 
                    */
                    return new ReturnJSon<int, string, object>(1, "成功",
                        new
                        {
                            appid = PayConfig.AppId,
                            timestamp = RequestHandler.TimeStamp,
                            nonceStr = RequestHandler.NonceStr,
                            package = reqUrl,
                            signMethod = "MD5",
                            paySign = packageReqHandler.CreatePaysign(reqUrl)
                        }
                    );
                }
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        /// <summary>
        /// 修理议价单支付
        /// </summary>
        [HttpPost]
        public void NotifyRepairMarginByWeiXin()
        {
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            // Apart from its prefix and its database step, this follows the same verify-and-reply
            // pattern as the other WeChat notify actions.
            ResponseHandler resHandler = new ResponseHandler(context);
            // The lock is held only to switch to the user config and pass AppKey to resHandler.
            // The signature check and the database work run after it is released.
            lock (PayConfigLock)
            {
                PayConfig.ChangeToUserConfig();
                resHandler.setKey(PayConfig.AppKey);
            }
            try
            {
                string sign;
                //判断签名
                if (resHandler.isWXsign(out sign))
                {
                    String return_code = resHandler.getParameter("return_code");       //返回状态码
                    String return_msg = resHandler.getParameter("return_msg");
                    //临时数据 暂时不使用
                    String appid = resHandler.getParameter("appid");
                    String mch_id = resHandler.getParameter("mch_id");
                    String device_info = resHandler.getParameter("device_info");
                    String nonce_str = resHandler.getParameter("nonce_str");


                    String result_code = resHandler.getParameter("result_code");   //业务结果
                    String err_code = resHandler.getParameter("err_code");
                    string err_code_des = resHandler.getParameter("err_code_des");    //错误代码描述
                    String openid = resHandler.getParameter("openid");
                    String is_subscribe = resHandler.getParameter("is_subscribe");
                    String trade_type = resHandler.getParameter("trade_type");
                    String bank_type = resHandler.getParameter("bank_type");
                    String total_fee = resHandler.getParameter("total_fee");
                    String fee_type = resHandler.getParameter("fee_type");
                    String transaction_id = resHandler.getParameter("transaction_id");
                    String out_trade_no = resHandler.getParameter("out_trade_no");   //商户订单号
                    String attach = resHandler.getParameter("attach");
                    String time_end = resHandler.getParameter("time_end");
                    // Only a non-empty order number with SUCCESS in both codes reaches the
                    // database. Everything else is logged and answered SUCCESS/OK below.
                    if (!out_trade_no.Equals("") && return_code.Equals("SUCCESS") && result_code.Equals("SUCCESS"))
                    {
                        //通知
                        out_trade_no = out_trade_no.Replace("RO_PaymentID-", "");
                        // RO_PaymentID-17 becomes 17, the PaymentID of the record saved by
                        // MakeRepairMarginPayment.
                        using (var cContext = new CommunityEntities())
                        {
                            // An unknown PaymentID throws with the missing-record message, and the
                            // catch answers FAILED with that text.
                            var Payment = cContext.Payments.Find(int.Parse(out_trade_no));
                            if (Payment == null)
                            {
                                throw new Exception("支付记录缺失:" + out_trade_no);
                            }
                            else if (!Payment.Finished)
                            {
                                // Finished is the once-only guard: a repeated notification finds
                                // it true and changes nothing. The method recorded at creation,
                                // NoPay, is replaced here.
                                Payment.method = PayMethod.WeiXin;
                                Payment.Finished = true;
                                // The repair order moves to Repairing only from ForToPay. In any
                                // other status, the Payment is still marked finished and the
                                // status stays as it is.
                                var ro = cContext.RepairOrders.Find(Payment.RepairOrderID);
                                if (ro.Status == RepairOrderStatus.ForToPay)
                                {
                                    ro.Status = RepairOrderStatus.Repairing;
                                }
                                // The Payment and the repair order status are saved in one
                                // SaveChanges, so a failure stores neither.
                                cContext.SaveChanges();
                            }
                        }
                        LogUtil.WriteLog("微信通知成功");
                        ResponseResultFromWeixin("SUCCESS", "OK");
                    }
                    else
                    {
                        // A signed but unsuccessful result is logged and answered SUCCESS/OK, and
                        // the Payment stays unfinished.
                        LogUtil.WriteLog("微信Notify 页面  支付失败，支付信息   total_fee= " + total_fee + "、err_code_des=" + err_code_des + "、result_code=" + result_code);
                        ResponseResultFromWeixin("SUCCESS", "OK");
                    }
                }
                else
                {
                    LogUtil.WriteLog("Notify 页面  isWXsign= false ，错误信息：" + sign + "");
                    // FAILED is returned when the signature does not match the user config key.
                    ResponseResultFromWeixin("FAILED", "Sign is false");
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog("Notify 页面  发送异常错误：" + ex.Message);
                // The exception text is also sent back in return_msg.
                ResponseResultFromWeixin("FAILED", ex.Message);
            }
            EndResponse();
        }
        /// <summary>
        /// 修理议价单修理费支付通知
        /// </summary>
        [HttpPost]
        public void NotifyRepairMarginByAlipay()
        {
            // This mirrors NotifySaleOrderPaidByAlipay for verification and reply, but finishes an
            // existing Payment instead of creating one.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            HttpRequestBase request = context.Request;

            SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
            // The copy runs before the try, so an exception here skips both the fail reply and
            // EndResponse.
            foreach (string k in context.Request.Form.AllKeys)
            {
                sPara.Add(k, request.Form[k]);
            }
            try
            {
                Notify aliNotify = new Notify();
                // The database is read only after Verify accepts the sorted fields together with
                // notify_id and sign.
                if (aliNotify.Verify(sPara, request.Form["notify_id"], request.Form["sign"]))//验证
                {
                    // Here out_trade_no is the bare PaymentID, e.g. "17", without the
                    // RO_PaymentID- prefix used in the WeChat flow.
                    string out_trade_no = request.Form["out_trade_no"];
                    //商户订单号，也就是PaymentID
                    string trade_no = request.Form["trade_no"];
                    //支付宝交易号
                    string trade_status = request.Form["trade_status"];
                    //交易状态
                    string total_fee = request.Form["price"];
                    using (var cContext = new CommunityEntities())
                    {
                        // An unknown PaymentID throws, and the catch answers fail.
                        var Payment = cContext.Payments.Find(int.Parse(out_trade_no));
                        if (Payment == null)
                        {
                            throw new Exception("支付记录缺失:" + out_trade_no);
                        }
                        else if (!Payment.Finished && IsPaid(trade_status))
                        {
                            // The step is guarded twice: the Payment must be unfinished and the
                            // status a paid one. An unpaid status leaves the Payment unfinished,
                            // so a later paid notification can still finish it.
                            Payment.method = PayMethod.Alipay;
                            Payment.Finished = true;
                            // The repair order advances only from ForToPay to Repairing. In other
                            // statuses, only the Payment changes.
                            var ro = cContext.RepairOrders.Find(Payment.RepairOrderID);
                            if (ro.Status == RepairOrderStatus.ForToPay)
                            {
                                ro.Status = RepairOrderStatus.Repairing;
                            }
                            // The method, the Finished flag and any status change are stored
                            // together.
                            cContext.SaveChanges();
                        }
                    }
                    // Success is sent for every verified notification that raised no exception,
                    // whether or not anything changed.
                    context.Response.Write("success");
                    LogUtil.WriteLog("通知成功");
                }
                else
                {
                    context.Response.Write("fail");
                    LogUtil.WriteLog("参数验证失败");
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("fail");
                LogUtil.WriteLog("出现异常:" + ex.Message);

            }
            // Every path of this action ends here.
            EndResponse();
        }
        /// <summary>
        /// 用户用账户内的余额支付一个销售单
        /// </summary>

        [HttpGet]
        public object PaySaleOrderByUser(string phonenum, int SaleOrderID)
        {
            // The balance is debited directly with no external payment step, and the result is the
            // plain OK message.
            try
            {
                using (var cContext = new CommunityEntities())
                {
                    var user = cContext.GetUser(phonenum);
                    // An unknown ID gives null from Find, which is turned into an explicit error
                    // here rather than being passed to CreateSaleOrderPayment.
                    var so = cContext.SaleOrders.Find(SaleOrderID);
                    if (so == null)
                    {
                        throw new Exception("销售订单不存在");
                    }
                    // The debit uses the Sum that CreateSaleOrderPayment set on the new Payment: a
                    // balance of 100 and a Sum of 30 leave 70.
                    var pm = Payment.CreateSaleOrderPayment(user, so);
                    user.MoneyBalance -= pm.Sum;
                    pm.Finished = true;
                    cContext.Payments.Add(pm);
                    // The debit and the finished Payment are saved in one SaveChanges, so a
                    // failure keeps the old balance.
                    cContext.SaveChanges();
                }
                // OKMsg is returned only after the save has succeeded.
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }

        /// <summary>
        /// 用户发起提款请求
        /// </summary>
        [HttpPost]
        public object PostWithdrawRequestForUser()
        {
            // The request fields are read from the classic form collection rather than from bound
            // action parameters.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            var request = context.Request;
            try
            {
                using (var cContext = new CommunityEntities())
                {
                    // The user is found by the UserPhone form field, and the new request is tied
                    // to that user's UserID.
                    var user = cContext.GetUser(request.Form["UserPhone"]);

                    // Only UserID is set, so the request belongs to a user. The craftman action
                    // sets CraftmanID instead.
                    var req = new WithdrawRequest();
                    req.UserID = user.UserID;
                    // decimal.Parse uses the server's current culture. A missing Sum throws
                    // ArgumentNullException and a malformed one FormatException, both end as
                    // ReturnMsg(e), and nothing is saved.
                    req.Sum = decimal.Parse(request.Form["Sum"]);
                    req.BankAccName = request.Form["BankAccName"];
                    req.BankAccount = request.Form["BankAccount"];
                    req.OpenBank = request.Form["OpenBank"];
                    req.Alipay = request.Form["Alipay"];
                    req.Wiexin = request.Form["Wiexin"];
                    // The request is only recorded. No balance changes in this action.
                    cContext.WithdrawRequests.Add(req);
                    cContext.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        [HttpPost]
        public object PostWithdrawRequestForCraftman()
        {
            // Identical to the user withdraw action, except that the owner is a craftman found by
            // CraftmanPhone.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            var request = context.Request;
            try
            {
                using (var cContext = new CommunityEntities())
                {
                    var craftman = cContext.GetCraftman(request.Form["CraftmanPhone"]);

                    var req = new WithdrawRequest();
                    // Only CraftmanID is set, so the request belongs to the craftman.
                    req.CraftmanID = craftman.CraftmanID;
                    // The same parsing rules as the user action apply, and a bad Sum saves
                    // nothing.
                    req.Sum = decimal.Parse(request.Form["Sum"]);
                    req.BankAccName = request.Form["BankAccName"];
                    req.BankAccount = request.Form["BankAccount"];
                    req.OpenBank = request.Form["OpenBank"];
                    req.Alipay = request.Form["Alipay"];
                    req.Wiexin = request.Form["Wiexin"];
                    cContext.WithdrawRequests.Add(req);
                    // The request is stored, and no craftman balance is touched here.
                    cContext.SaveChanges();
                }
                return ReturnMsg.OKMsg;
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        [HttpPost]
        public void NotifyUserChargeByAlipay()
        {
            // This credits a user's balance for an Alipay recharge whose Payment was saved
            // unfinished by MakeUserChargePayment.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            HttpRequestBase request = context.Request;

            SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
            // The copy is outside the try, so an exception here gets no fail reply.
            foreach (string k in context.Request.Form.AllKeys)
            {
                sPara.Add(k, request.Form[k]);
            }
            try
            {
                Notify aliNotify = new Notify();
                // The database is touched only after the signature has been verified.
                if (aliNotify.Verify(sPara, request.Form["notify_id"], request.Form["sign"]))//验证
                {
                    // out_trade_no is the bare PaymentID, e.g. "23".
                    string out_trade_no = request.Form["out_trade_no"];
                    //商户订单UserRecharge号，也就是PaymentID
                    string trade_no = request.Form["trade_no"];
                    //支付宝交易号
                    string trade_status = request.Form["trade_status"];
                    //交易状态
                    string total_fee = request.Form["price"];
                    using (var cContext = new CommunityEntities())
                    {
                        // An unknown PaymentID throws, and the reply is fail.
                        var Payment = cContext.Payments.Find(int.Parse(out_trade_no));
                        if (Payment == null)
                        {
                            throw new Exception("支付记录缺失:" + out_trade_no);
                        }
                        else if (!Payment.Finished && IsPaid(trade_status))
                        {
                            // The balance belongs to the user linked to the Payment, not to anyone
                            // named in the notification.
                            var u = cContext.Users.Find(Payment.UserID);
                            // The price field is credited as the amount itself, not divided by 100
                            // as the WeChat total_fee is: price "50.00" adds 50.00. A missing
                            // price throws, and nothing is saved.
                            u.MoneyBalance += decimal.Parse(total_fee);
                            Payment.Finished = true;
                            Payment.method = PayMethod.Alipay;
                            // The credit, the Finished flag and the method are saved together, so
                            // a repeat notification finds Finished set and credits nothing more.
                            cContext.SaveChanges();
                        }
                    }
                    context.Response.Write("success");
                    LogUtil.WriteLog("通知成功");
                }
                else
                {
                    context.Response.Write("fail");
                    LogUtil.WriteLog("参数验证失败");
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("fail");
                LogUtil.WriteLog("出现异常:" + ex.Message);

            }
            // Every path ends here.
            EndResponse();



        }
        [HttpGet]
        public object MakeRepairMarginPayment(int RepairOrderID, decimal paysum)
        {
            // This saves an unfinished Payment for a repair order and returns it, together with
            // the Sum the client sent.
            try
            {
                using (var cContext = new CommunityEntities())
                {
                    //用户可能改变了议价花费，
                    var ro = cContext.GetRepairOrder(RepairOrderID);
                    // The client-sent paysum overwrites the repair order's Sum, which
                    // QueryRepairOrderMarginPreorder later reads as the WeChat amount.
                    ro.Sum = paysum;

                    // NoPay stays the method until a notification sets WeiXin or Alipay while
                    // finishing the Payment.
                    var pm = Payment.CreateRepairOrderMarginPayment(ro, PayMethod.NoPay, paysum);
                    //不在此处减金额，通知成功再减
                    pm.Finished = false;

                    // ro.Sum and the new Payment are saved in one SaveChanges.
                    cContext.Payments.Add(pm);
                    cContext.SaveChanges();
                    // The client needs this Payment's ID as PaymentID for the preorder, and the
                    // notify actions find it again by that ID.
                    return new ReturnJSon<int, string, Payment>(1, "成功", pm);
                }
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        [HttpGet]
        public object MakeCraftmanChargePayment(string phonenum, decimal paysum)
        {
            // This stores an unfinished craftman recharge Payment for later Alipay or WeChat
            // completion.
            try
            {
                using (var cContext = new CommunityEntities())
                {
                    var craftman = cContext.GetCraftman(phonenum);
                    // Alipay is recorded at creation. NotifyCraftmanRechangePaidByWX overwrites it
                    // with WeiXin when it finishes the Payment.
                    var pm = Payment.CreateCraftmanChargePayment(craftman, PayMethod.Alipay, paysum);
                    // An unfinished Payment is what lets either notify action credit it, and only
                    // once.
                    pm.Finished = false;

                    cContext.Payments.Add(pm);
                    cContext.SaveChanges();
                    // The returned Payment carries the ID that QueryCraftmanRechargePreorder takes
                    // as PaymentID.
                    return new ReturnJSon<int, string, Payment>(1, "成功", pm);
                }
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        [HttpGet]
        public object MakeUserChargePayment(string phonenum, decimal paysum)
        {
            // This is the user counterpart of MakeCraftmanChargePayment.
            try
            {
                using (var cContext = new CommunityEntities())
                {
                    var user = cContext.GetUser(phonenum);
                    // The method starts as Alipay. NotifyUserChangeByWX overwrites it with WeiXin
                    // if WeChat completes the charge.
                    var pm = Payment.CreateUserChargePayment(user, PayMethod.Alipay, paysum);
                    // Left unfinished, so that a notify action credits the balance exactly once.
                    pm.Finished = false;

                    cContext.Payments.Add(pm);
                    cContext.SaveChanges();
                    // The returned Payment's ID is what the Alipay and WeChat flows use to find
                    // it.
                    return new ReturnJSon<int, string, Payment>(1, "成功", pm);
                }
            }
            catch (QuameRioException e)
            {
                return new ReturnMsg<QuameRioErrType, string>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                return new ReturnMsg(e);
            }
        }
        [HttpPost]
        public void NotifyCraftmanChargeByAlipay()
        {
            // This credits a craftman for an Alipay recharge stored by MakeCraftmanChargePayment.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            HttpRequestBase request = context.Request;

            SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
            // The copy runs before the try, so an exception here skips the fail reply.
            foreach (string k in context.Request.Form.AllKeys)
            {
                sPara.Add(k, request.Form[k]);
            }
            try
            {
                Notify aliNotify = new Notify();
                // Nothing is read or changed unless the signature verifies.
                if (aliNotify.Verify(sPara, request.Form["notify_id"], request.Form["sign"]))//验证
                {
                    // out_trade_no is the bare PaymentID.
                    string out_trade_no = request.Form["out_trade_no"];
                    //商户订单号，也就是PaymentID
                    string trade_no = request.Form["trade_no"];
                    //支付宝交易号
                    string trade_status = request.Form["trade_status"];
                    //交易状态
                    string total_fee = request.Form["price"];
                    using (var cContext = new CommunityEntities())
                    {
                        // An unknown PaymentID throws, and the reply is fail.
                        var Payment = cContext.Payments.Find(int.Parse(out_trade_no));
                        if (Payment == null)
                        {
                            throw new Exception("支付记录缺失:" + out_trade_no);
                        }
                        else if (!Payment.Finished && IsPaid(trade_status))
                        {
                            // The craftman linked to the Payment is credited through Recharge,
                            // rather than through a field added to directly as on the user path.
                            var u = cContext.Craftmen.Find(Payment.CraftmanID);
                            // price is passed on as the amount itself: "19.99" recharges 19.99.
                            u.Recharge(decimal.Parse(total_fee));
                            Payment.method = PayMethod.Alipay;
                            Payment.Finished = true;
                            // The recharge and the Finished flag are stored together, so a
                            // repeated notification credits nothing.
                            cContext.SaveChanges();
                        }
                    }
                    context.Response.Write("success");
                    LogUtil.WriteLog("通知成功");
                }
                else
                {
                    context.Response.Write("fail");
                    LogUtil.WriteLog("参数验证失败");
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("fail");
                LogUtil.WriteLog("出现异常:" + ex.Message);

            }
            // Every path ends here.
            EndResponse();
        }
        /// <summary>
        /// 微信支付通知。这个不发json数据
        /// </summary>
        [HttpPost]
        public void NotifyUserChangeByWX()
        {
            // This credits a user's balance for a WeChat recharge ordered through
            // QueryUserRechargePreorder.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];
            ResponseHandler resHandler = new ResponseHandler(context);
            // The key comes from the user config, the same one QueryUserRechargePreorder signed
            // with.
            lock (PayConfigLock)
            {
                PayConfig.ChangeToUserConfig();
                resHandler.setKey(PayConfig.AppKey);
            }
            try
            {
                string sign;
                //判断签名
                if (resHandler.isWXsign(out sign))
                {
                    String return_code = resHandler.getParameter("return_code");       //返回状态码
                    String return_msg = resHandler.getParameter("return_msg");
                    //临时数据 暂时不使用
                    String appid = resHandler.getParameter("appid");
                    String mch_id = resHandler.getParameter("mch_id");
                    String device_info = resHandler.getParameter("device_info");
                    String nonce_str = resHandler.getParameter("nonce_str");


                    String result_code = resHandler.getParameter("result_code");   //业务结果
                    String err_code = resHandler.getParameter("err_code");
                    string err_code_des = resHandler.getParameter("err_code_des");    //错误代码描述
                    String openid = resHandler.getParameter("openid");
                    String is_subscribe = resHandler.getParameter("is_subscribe");
                    String trade_type = resHandler.getParameter("trade_type");
                    String bank_type = resHandler.getParameter("bank_type");
                    String total_fee = resHandler.getParameter("total_fee");
                    String fee_type = resHandler.getParameter("fee_type");
                    String transaction_id = resHandler.getParameter("transaction_id");
                    String out_trade_no = resHandler.getParameter("out_trade_no");   //商户订单号
                    String attach = resHandler.getParameter("attach");
                    String time_end = resHandler.getParameter("time_end");
                    // Only a signed success with a non-empty order number reaches the database.
                    if (!out_trade_no.Equals("") && return_code.Equals("SUCCESS") && result_code.Equals("SUCCESS"))
                    {
                        //通知
                        out_trade_no = out_trade_no.Replace("UR_PaymentID-", "");
                        // UR_PaymentID-23 becomes 23. Any other shape makes int.Parse throw, and
                        // the reply is FAILED.
                        using (var cContext = new CommunityEntities())
                        {
                            // An unknown PaymentID throws with the missing-record message.
                            var Payment = cContext.Payments.Find(int.Parse(out_trade_no));
                            if (Payment == null)
                            {
                                throw new Exception("支付记录缺失:" + out_trade_no);
                            }
                            else if (!Payment.Finished)
                            {
                                // The balance belongs to the user linked to the Payment.
                                var u = cContext.Users.Find(Payment.UserID);
                                // WeChat total_fee is in fen: "5000" / 100 = 50.00 is added. The
                                // credit follows the paid amount, not Payment.Sum.
                                decimal totalfeedecimal = decimal.Parse(total_fee) / (decimal)100;
                                u.MoneyBalance += totalfeedecimal;
                                Payment.Finished = true;
                                Payment.method = PayMethod.WeiXin;
                                // Balance, Finished flag and method are saved together. A repeat
                                // finds Finished set and credits nothing more.
                                cContext.SaveChanges();
                            }
                        }
                        LogUtil.WriteLog("微信通知成功");
                        ResponseResultFromWeixin("SUCCESS", "OK");
                    }
                    else
                    {
                        LogUtil.WriteLog("微信Notify 页面  支付失败，支付信息   total_fee= " + total_fee + "、err_code_des=" + err_code_des + "、result_code=" + result_code);
                        // An unsuccessful result is logged, answered SUCCESS/OK, and leaves the
                        // Payment unfinished.
                        ResponseResultFromWeixin("SUCCESS", "OK");
                    }
                }
                else
                {
                    LogUtil.WriteLog("Notify 页面  isWXsign= false ，错误信息：" + sign + "");
                    ResponseResultFromWeixin("FAILED", "Sign is false");
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog("Notify 页面  发送异常错误：" + ex.Message);
                ResponseResultFromWeixin("FAILED", ex.Message);
            }
            // Every path ends here.
            EndResponse();
        }
        [HttpPost]
        public void NotifyCraftmanRechangePaidByWX()
        {
            // This credits a craftman for a WeChat recharge ordered through
            // QueryCraftmanRechargePreorder.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];
            ResponseHandler resHandler = new ResponseHandler(context);
            lock (PayConfigLock)
            {
                // The craftman config is required here, because that preorder was signed with the
                // craftman key. The user config would make isWXsign fail.
                PayConfig.ChangeToCraftmanConfig();
                resHandler.setKey(PayConfig.AppKey);
            }
            try
            {
                string sign;
                //判断签名
                if (resHandler.isWXsign(out sign))
                {
                    String return_code = resHandler.getParameter("return_code");       //返回状态码
                    String return_msg = resHandler.getParameter("return_msg");
                    //临时数据 暂时不使用
                    String appid = resHandler.getParameter("appid");
                    String mch_id = resHandler.getParameter("mch_id");
                    String device_info = resHandler.getParameter("device_info");
                    String nonce_str = resHandler.getParameter("nonce_str");


                    String result_code = resHandler.getParameter("result_code");   //业务结果
                    String err_code = resHandler.getParameter("err_code");
                    string err_code_des = resHandler.getParameter("err_code_des");    //错误代码描述
                    String openid = resHandler.getParameter("openid");
                    String is_subscribe = resHandler.getParameter("is_subscribe");
                    String trade_type = resHandler.getParameter("trade_type");
                    String bank_type = resHandler.getParameter("bank_type");
                    String total_fee = resHandler.getParameter("total_fee");
                    String fee_type = resHandler.getParameter("fee_type");
                    String transaction_id = resHandler.getParameter("transaction_id");
                    String out_trade_no = resHandler.getParameter("out_trade_no");   //商户订单号
                    String attach = resHandler.getParameter("attach");
                    String time_end = resHandler.getParameter("time_end");
                    // The same gate applies as in the other WeChat notify actions.
                    if (!out_trade_no.Equals("") && return_code.Equals("SUCCESS") && result_code.Equals("SUCCESS"))
                    {
                        //通知
                        out_trade_no = out_trade_no.Replace("CR_PaymentID-", "");
                        // CR_PaymentID-9 becomes 9, the PaymentID saved by
                        // MakeCraftmanChargePayment.
                        using (var cContext = new CommunityEntities())
                        {
                            var Payment = cContext.Payments.Find(int.Parse(out_trade_no));
                            if (Payment == null)
                            {
                                // A missing Payment is answered FAILED with this message.
                                throw new Exception("支付记录缺失:" + out_trade_no);
                            }
                            else if (!Payment.Finished)
                            {
                                var u = cContext.Craftmen.Find(Payment.CraftmanID);
                                // The fen amount is converted to yuan: "1999" / 100 = 19.99.
                                decimal totalfeedecimal = decimal.Parse(total_fee) / (decimal)100;
                                // The paid amount, not Payment.Sum, is what Recharge receives.
                                u.Recharge(totalfeedecimal);
                                Payment.method = PayMethod.WeiXin;
                                Payment.Finished = true;
                                // The recharge, the method and the Finished flag are stored
                                // together, so a repeat notification credits once only.
                                cContext.SaveChanges();
                            }
                        }
                        LogUtil.WriteLog("微信通知成功");
                        ResponseResultFromWeixin("SUCCESS", "OK");
                    }
                    else
                    {
                        LogUtil.WriteLog("微信Notify 页面  支付失败，支付信息   total_fee= " + total_fee + "、err_code_des=" + err_code_des + "、result_code=" + result_code);
                        // An unsuccessful result changes nothing and is answered SUCCESS/OK.
                        ResponseResultFromWeixin("SUCCESS", "OK");
                    }
                }
                else
                {
                    LogUtil.WriteLog("Notify 页面  isWXsign= false ，错误信息：" + sign + "");
                    ResponseResultFromWeixin("FAILED", "Sign is false");
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog("Notify 页面  发送异常错误：" + ex.Message);
                ResponseResultFromWeixin("FAILED", ex.Message);
            }
            // Every path ends here.
            EndResponse();
        }
        /// <summary>
        /// 回调微信
        /// 微信检查这个数据
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="msg"></param>
        private void ResponseResultFromWeixin(string ret, string msg)
        {
            // This is called once on each path of the WeChat notify actions, before EndResponse,
            // and writes straight to the classic response.
            System.Web.HttpContextBase context = (System.Web.HttpContextBase)Request.Properties["MS_HttpContext"];//获取传统context
            HttpResponseBase Response = context.Response;
            //记录返回回的东西--不能有空格
            Response.Write("<xml>");
            // ret and msg are placed inside CDATA unchanged, so an exception message containing <
            // or & goes out as is.
            Response.Write("<return_code><![CDATA[" + ret + "]]></return_code>");
            Response.Write("<return_msg><![CDATA[" + msg + "]]></return_msg>");
            Response.Write("</xml>");
        }

        /// <summary>
        /// Ends a notification's reply with what was written to the response: a void action would
        /// answer 204 No Content, which drops the text, and Mono's Response.End aborts the thread.
        /// </summary>
        private static void EndResponse()
        {
            // The throw happens outside each caller's try/catch, so it leaves the action carrying
            // status OK.
            throw new HttpResponseException(System.Net.HttpStatusCode.OK);
        }

    }
}
