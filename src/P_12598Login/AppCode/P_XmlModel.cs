using System;

namespace P_12598Login.AppCode
{
    /// <summary>
    /// 一条提醒通知的数据
    /// </summary>
    public class P_XmlModel
    {
        /// <summary>
        /// 买家名称
        /// </summary>
        public string BuyerName { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public int TheID { get; set; }
        /// <summary>
        /// 提醒类别:1新订单 2买家付款 3新邮件 4买家登录
        /// </summary>
        public int Flag { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime TheDateTime { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal Money { get; set; }
    }
}
