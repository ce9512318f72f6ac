/*
 * An asynchronous contract for a client of an MES server. It covers operator login, fetching
 * remote parameter sets and reporting parameter changes, and moving single or multiple bars and
 * cells into and out of a station. It also covers raw-material passes, process and result
 * parameter uploads, and reporting equipment status, alarms, energy meters and collected sensor
 * data. Most methods take the server url with site, line and equipment identifiers, so callers
 * hold that context and pass it on every call. Results come back as tuples whose first element is
 * a success flag, usually followed by the server's message.
 */
using CyleRa.Helper;
using CyleRa.MES.Enums;
using CyleRa.MES.Models;
using CyleRa.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace CyleRa.MES
{
    /// <summary>
    /// Calls that judge a product also return a MesResType, and batch variants return lists of
    /// messages and MesResType values instead of single ones. ManyCellInStationAsync1 differs from
    /// ManyCellInStationAsync only by an extra list of cell codes. The card-ID login overload
    /// returns no MES user name, unlike the password overload. RawMaterialStationAsync and
    /// UploadDeviceCollectDataAsync take no site or line code. ProducResultParamAsync and
    /// UploadEquStatusAsync return the response text as resJson rather than a message. None of the
    /// methods take a CancellationToken.
    /// </summary>
    public interface IMes
    {
        /// <summary>
        /// 操作员登录验证
        /// </summary>
        Task<(bool res, string message, string mesuserName)> LoginEnyityAsync(string url, string siteCode, string lineCode, string equipNum, string userName, string passWord);

        /// <summary>
        /// 操作员登录验证
        /// </summary>
        Task<(bool res, string message)> LoginEnyityAsync(string url, string siteCode, string lineCode, string equipNum, string UserCardID);

        /// <summary>
        /// 远程参数获取 查询MES服务端数据
        /// </summary>
        Task<(ParamReturnData Data, string message)> GetParamSetRequestAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName);

        /// <summary>
        /// 参数更改信息提交服务端
        /// </summary>
        Task<(bool res, string mesage)> ParamChangeAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<TagListItem> paramChangeItems);

        /// <summary>
        /// 单bar入站(MES)-----单bar加工过站（单bar）
        /// </summary>
        Task<(bool res, string message, MesResType mesResType)> SingleCellInStationAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, string BarCode);

        /// <summary>
        /// 电芯FT入站(MES)-----
        /// </summary>
        Task<(bool res, string message, MesResType mesResType)> SingleFTCellInStationAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, string BarCode);

        /// <summary>
        /// 多bar入站(MES)--------多bar加工过站
        /// </summary>
        Task<(bool res, List<string> mesMessage, List<MesResType> mesResType)> ManyCellInStationAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<string> listBar);

        /// <summary>
        /// Adds the matched cell codes to the batch check-in result.
        /// </summary>
        Task<(bool res, List<string> mesMessage, List<MesResType> mesResType, List<string> cellCode)> ManyCellInStationAsync1(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<string> listBar);

        /// <summary>
        /// 出库信息获取(MES)-----调用接口执行在送料机构上（每次最多200个）
        /// </summary>
        Task<(bool res, List<string> mesMessage, List<MesResType> mesResType)> OutboundInformationsAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<BGearEntity> listBar);

        /// <summary>
        /// 单bar出站(MES)----单bar过站过站
        /// </summary>
        Task<(bool res, string message, MesResType mesResType)> SingleCellInAndOutStationAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, BGearEntity m, int type, string materialLotCodeLocator);

        /// <summary>
        /// 原材料过站-----
        /// </summary>
        Task<(bool res, string message, MesResType mesResType)> RawMaterialStationAsync(string url, string MaterialCode, string equipNum, string BarCode);

        /// <summary>
        /// 产品工艺参数上传(MES)-----
        /// </summary>
        Task<(bool res, string message)> ProductProcessParamAsync(string url, string siteCode, string userName, string equipNum, string lineCode, string materialCode, MesUploadType unloadType, List<ProductProcessParam> productProcessParam);

        /// <summary>
        /// 产品结果值上传(MES)-----
        /// </summary>
        Task<(bool res, string resJson)> ProducResultParamAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, BGearEntity m, MesUploadType unloadType, string insertTime);

        /// <summary>
        /// 单bar入站、出站(MES)--------多bar加工过站-
        /// </summary>
        Task<(bool res, string message, MesResType mesResType)> SingleCellOutStationAsync(string url, string siteCode, string lineCode, string equipNum, string modelName, string materialCode, string userName, BGearEntity m, int type, string materialLotCodeLocator);

        /// <summary>
        /// 多barBin出站(MES)
        /// </summary>
        Task<(bool res, List<string> mesage, List<MesResType> mesResType)> ManyCellOutStationAsync(string url, string siteCode, string lineCode, string equipNum, string modelName, string materialCode, string userName, List<BGearEntity> m, int type, string materialLotCodeLocator);

        /// <summary>
        /// 设备状态上传(MES)
        /// </summary>
        Task<(bool res, string resJson)> UploadEquStatusAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, string guid, string statusCode, List<FaultCodeList> faultCodes);

        /// <summary>
        /// 设备告警上传(MES)
        /// </summary>
        Task<(bool res, string mesage)> UploadEquAlarmAsync(string url, string siteCode, string lineCode, string equipNum, string materialCode, string userName, List<AlarmData> alarmObj, string guid);

        /// <summary>
        /// 设备电表MES服务端对接
        /// </summary>
        Task<(bool res, string mesage)> UploadEquEnergyAsync(string url, string siteCode, string lineCode, string equipNum, string userName, List<string> electricMeterNum, List<WattrMeter> wattrs);

        /// <summary>
        /// 设备上传收集数据 防尘风速 设备 F31#
        /// </summary>
        Task<(bool res, string mesage)> UploadDeviceCollectDataAsync(string url, string equipNum, List<string> antiDustAirSpeedNum, List<float> collectData);
    }
}
