/*
 * Models the JSON body for creating a shipment order and the carrier's reply to it, using
 * Newtonsoft.Json. In clsDonHangUploadJT, only the properties without [JsonIgnore] go into the
 * serialized payload. The ignored ones turn coded field values into Vietnamese display labels,
 * expose the receiver's details, and hold local tracking data about the upload. DuDieuKienUp
 * combines the readiness checks of the sender, the receiver and each item. clsKetQuaTaoDonJT and
 * clsResponseitemJT give a response its result code, message and waybill data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace FacebookLivePrinter.Pages.NghiepVu.DayDon
{
    public class clsDonHangUploadJT
    {
        public string customerCode { get; set; }
        public string password { get; set; }
        public string txlogisticId { get; set; }
        public int orderType { get; set; }
        public int selfAddress { get; set; }
        public string serviceType { get; set; }
        public string payType { get; set; }
        public string productType { get; set; }
        public string goodsType { get; set; }
        public string partSign { get; set; }
        public int deliveryType { get; set; }
        public clsNguoiGuiJT sender { get; set; }
        public clsNguoiNhanJT receiver { get; set; }
        public List<clsHangHoaJT> items { get; set; }
        public clsThongTinDonHangJT packageInfo { get; set; }

        public string sendStartTime { get; set; }
        public string sendEndTime { get; set; }

        //Thông tin khai giá
        public double goodsValue { get; set; }
        /// <summary>
        /// Unlike goodsValue, the cash-on-delivery amount is typed as a string, so it serializes as
        /// a JSON string rather than a number.
        /// </summary>
        public string codMoney { get; set; }
        public int isInsured { get; set; }

        public string transportType { get; set; }

        public string remark { get; set; }

        [JsonIgnore]
        public string orderTypeString
        {
            // Only orderType 1 gets the first label; every other value, including 0, is labelled
            // as a return shipment.
            get { return orderType == 1 ? "Bình thường" : "Chuyển hoàn"; }
        }

        [JsonIgnore]
        public string selfAddressString { get { return selfAddress == 0 ? "Theo JT" : "Theo GOV"; } }
        [JsonIgnore]
        public string serviceTypeSring { get { return serviceType == "1" ? "Bưu tá lấy" : "Shop đem ra trạm"; } }
        [JsonIgnore]
        public string payTypeString { get { return payType == "PP_PM" ? "Thanh toán cuối tháng" : (payType == "PP_CASH" ? "Người gửi thanh toán" : (payType == "CC_CASH" ? "Người nhận thanh toán" : "Không xác định")); } }
        [JsonIgnore]
        public string goodsTypeString { get { return goodsType == "bm000001" ? "Tài liệu" : (goodsType == "bm000010" ? "Hàng hoá" : (goodsType == "bm000011" ? "Hàng tươi sống" : "Không xác định")); } }
        [JsonIgnore]
        public string partSignString { get { return string.IsNullOrEmpty(partSign) ? "" : (partSign == "1" ? "Một phần" : (partSign == "0" ? "Toàn phần" : "Không xác định")); } }
        [JsonIgnore]
        public string deliveryTypeString { get { return deliveryType == 1 ? "Bình thường" : (deliveryType == 2 ? "Khách tự đến lấy" : "Không xác định"); } }
        [JsonIgnore]
        public string isInsuredString { get { return isInsured == 0 ? "Không khai giá" : (isInsured == 1 ? "Có khai giá" : "Không xác định"); } }
        [JsonIgnore]
        public bool DuDieuKienUp { get { if (sender != null && !sender.KiemTraDieuKienUp()) { return false; } if (receiver != null && !receiver.KiemTraDieuKienUp()) { return false; } if (!KiemTraDieuKienUpHangHoa()) { return false; } return true; } }

        /// <summary>
        /// Returns true for a null or empty item list, and stops at the first item whose check
        /// fails.
        /// </summary>
        public bool KiemTraDieuKienUpHangHoa()
        {
            //Kiểm tra đơn hàng từng Item
            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    if (!item.KiemTraDieuKienUp()) { return false; }
                }
            }
            return true;
        }

        [JsonIgnore]
        public string TenNguoiNhan { get { return receiver?.name; } }
        [JsonIgnore]
        public string SoDienThoaiNguoiNhan { get { return receiver?.mobile; } }
        [JsonIgnore]
        public string DiaChiNguoiNhan { get { return receiver?.address; } }
        [JsonIgnore]
        public string PhuongXaNguoiNhan { get { return receiver?.area; } }
        [JsonIgnore]
        public string QuanHuyenPhuongNhan { get { return receiver?.city; } }
        [JsonIgnore]
        public string TinhThanhNguoiNhan { get { return receiver?.prov; } }

        /// <summary>
        /// These fields are local bookkeeping for one order (amounts, codes, upload time and
        /// result) and are excluded from the request JSON.
        /// </summary>
        [JsonIgnore]
        public double TongTienThuHo { get; set; }
        [JsonIgnore]
        public int idDonHang { get; set; }
        [JsonIgnore]
        public double SoLuong { get; set; }
        [JsonIgnore]
        public string MaPhanHang { get; set; }
        [JsonIgnore]
        public string MaBuuCuc { get; set; }
        [JsonIgnore]
        public string MaVanDon { get; set; }
        [JsonIgnore]

        public DateTime? DayDonLuc { get; set; }
        [JsonIgnore]
        public string KetQuaDayDon { get; set; }
        [JsonIgnore]

        public string DanhSachMatHang
        {
            get
            {
                if (items != null && items.Count > 0)
                {
                    // Each item becomes "number x name" with no spaces, e.g. number 2 and itemname
                    // "Áo" give "2xÁo". Two items join as "2xÁo;1xQuần".
                    var lstString = items.Select(itm => itm.number + "x" + itm.itemname);
                    return string.Join(";", lstString);
                }
                else
                {
                    // No items gives null, not an empty string.
                    return null;
                }
            }
        }

        [JsonIgnore]
        public string KieuLayHang { get { return this.serviceType == "6" ? "SHOP ĐEM RA" : "BƯU TÁ LẤY"; } }


    }

    /// <summary>
    /// Holds a create-order reply: a result code and message, with the created waybill details in
    /// data.
    /// </summary>
    public class clsKetQuaTaoDonJT
    {
        public string code { get; set; }
        public string msg { get; set; }
        public clsResponseitemJT data { get; set; }
    }

    public class clsResponseitemJT
    {
        public string billCode { get; set; }
        public string txlogisticId { get; set; }
        public string sortLine { get; set; }
        /// <summary>
        /// The fee amounts use decimal, so they avoid binary rounding of money values.
        /// </summary>
        public decimal codFee { get; set; }
        public decimal insuranceFee { get; set; }
        public decimal inquiryFee { get; set; }
        public string base64EncodeContent { get; set; }

    }

}
