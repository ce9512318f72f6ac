/*
 * Plain data classes for the JSON bodies sent to the MES server and the responses read back,
 * matching the calls declared in IMes. Request classes repeat the site, line, equipment, material
 * and user fields, so each body is self-contained. Response classes share success and message
 * fields, and batch replies add a rows list with one result per item. With default serializer
 * settings the property names are the JSON keys as written, so renaming a member changes the wire
 * format. Most dates, quantities and limits are strings, leaving formatting and parsing to the
 * caller.
 */
using System;
using System.Collections.Generic;

namespace CyleRa.MES.Models
{
    /// <summary>
    /// 设备状态
    /// </summary>
    public class EqpStatusParam
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string equipNum { get; set; }
        public string materialCode { get; set; }
        public string userName { get; set; }
        public string seatId { get; set; }
        /// <summary>
        /// Both recordDate and uploadTime are plain strings, so the caller chooses the date format
        /// the server expects.
        /// </summary>
        public string recordDate { get; set; }
        public string statusCode { get; set; }
        public string uploadTime { get; set; }
        /// <summary>
        /// Supplied by the caller; UploadEquStatusAsync takes it as its guid argument.
        /// </summary>
        public string guid { get; set; }
        /// <summary>
        /// Serialises as an array of objects, each holding one faultCode, rather than as an array
        /// of bare strings.
        /// </summary>
        public List<FaultCodeList> faultCodeList { get; set; }
    }

    /// <summary>
    /// 设备状态 
    /// </summary>
    public class FaultCodeList
    {
        public string faultCode { get; set; }
    }

    /// <summary>
    /// 远程参数设定
    /// </summary>
    public class ParamReturnData
    {
        public List<RowsItem> rows { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        /// <summary>
        /// The count the server reports, read as given; it is not computed from rows.
        /// </summary>
        public int total { get; set; }
    }

    public class RowsItem
    {
        public string tagGroupCode { get; set; }
        public string tagGroupDescription { get; set; }
        public List<ReturnDataTagListItem> tagList { get; set; }
    }

    public class ReturnDataTagListItem
    {
        public string tagCode { get; set; }
        public string tagDescription { get; set; }
        /// <summary>
        /// Every value and limit below is a string, while TagListItem holds its min and max as int,
        /// so copying limits between the two needs parsing.
        /// </summary>
        public string valueType { get; set; }
        public string unit { get; set; }
        public string standardValue { get; set; }
        public string trueValue { get; set; }
        public string falseValue { get; set; }
        public string minValue { get; set; }
        public string maxValue { get; set; }
        public string tagRemark { get; set; }
    }

    /// <summary>
    /// One material lot entry inside IdentiftyListItem.materialLotList.
    /// </summary>
    public class MaterialLotListItem
    {
        public string materialLotCode { get; set; }
        public string materialLotCodeLocator { get; set; }
    }

    public class IdentiftyListItem
    {
        public string identification { get; set; }
        public string qualityStatus { get; set; }
        public string qrCode { get; set; }
        public string ngMessage { get; set; }
        /// <summary>
        /// Neither list here is initialised, so both stay null until set.
        /// </summary>
        public List<string> ngCode { get; set; } 
        public List<MaterialLotListItem> materialLotList { get; set; } 
    }

    public class SingleCellOutStation
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string equipNum { get; set; }
        public string userName { get; set; }
        public string productType { get; set; }
        /// <summary>
        /// completeQty and type are strings here, while ManyCellOutStation holds type as int.
        /// </summary>
        public string completeQty { get; set; }
        public string materialCode { get; set; }
        public string containerCode { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can Add items without a null check.
        /// </summary>
        public List<IdentiftyListItem> identiftyList { get; set; } = new List<IdentiftyListItem>();
    }

    public class SingleCellInStation
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string equipNum { get; set; }
        public string materialCode { get; set; }
        public string userName { get; set; }
        /// <summary>
        /// Holds a single product code, unlike the list in ManyCellInStation.
        /// </summary>
        public string identification { get; set; }
        public string productType { get; set; }

    }

    public class ManyCellInStation
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string equipNum { get; set; }
        public string materialCode { get; set; }
        public string userName { get; set; }
        public string productType { get; set; }
        /// <summary>
        /// identificationList and containerCodeList are separate lists, and nothing here ties their
        /// lengths or order together.
        /// </summary>
        public List<string> identificationList { get; set; } 
        public List<string> containerCodeList { get; set; }
    }

    //多bar合一
    public class ManyCellOutStation
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string equipNum { get; set; }
        public string materialCode { get; set; }
        public string userName { get; set; }
        public string productType { get; set; }
        public string completeQty { get; set; }
        public string containerCode { get; set; }
        /// <summary>
        /// An int here, while SingleCellOutStation holds its type as a string.
        /// </summary>
        public int type { get; set; }
        public List<identiftyList> identiftyList { get; set; } 
    }

    public class identiftyList
    {
        public string identification { get; set; }
        public string materialLotCode { get; set; }//多bar码
        public string materialLotCodeLocator { get; set; }
        public string qualityStatus { get; set; }
        public string qrCode { get; set; }
        /// <summary>
        /// These three are public fields rather than properties. Newtonsoft.Json serialises public
        /// fields by default. They start as empty lists and an empty ngMessage, so they serialise
        /// as [] and "" instead of null.
        /// </summary>
        public List<string> materialLotList = new List<string>();
        public List<string> ngCode = new List<string>();
        public string ngMessage = "";
    }

    /// <summary>
    /// Carries both passWord and userCardID, matching the two LoginEnyityAsync overloads; any field
    /// left unset stays null.
    /// </summary>
    public class LoginEnyity
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string equipNum { get; set; }
        public string userName { get; set; }
        public string passWord { get; set; }
        public string userCardID { get; set; }
    }

    public class ParamChange
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string equipNum { get; set; }
        public string materialCode { get; set; }
        public string userName { get; set; }
        /// <summary>
        /// A string timestamp that the caller formats.
        /// </summary>
        public string changeTime { get; set; }
        public string tagGroupCode { get; set; }
        public string tagGroupDescription { get; set; }
        public List<TagListItem> tagList { get; set; }
    }

    public class TagListItem
    {
        public string tagCode { get; set; }
        public string unitBefore { get; set; }
        public string standardValueBefore { get; set; }
        public string trueValueBefore { get; set; }
        public string falseValueBefore { get; set; }
        /// <summary>
        /// The before and after limits are int, so a fractional limit cannot be held.
        /// </summary>
        public int minValueBefore { get; set; }
        public int maxValueBefore { get; set; }
        public string unitAfter { get; set; }
        public string standardValueAfter { get; set; }
        public string trueValueAfter { get; set; }
        public string falseValueAfter { get; set; }
        public int minValueAfter { get; set; }
        public int maxValueAfter { get; set; }
    }

    public class ProductProcessParam
    {

    }
    public class ProductResultParameters
    {
        public string equipNum { get; set; }
        /// <summary>
        /// A string, so a MesUploadType value has to be turned into its name or Description text
        /// before it is stored here.
        /// </summary>
        public string type { get; set; }//类型 DZ = 点钮。ZZ = 终值。 DD = 动点（工艺）,
        /// <summary>
        /// A string, so any structured content, such as a Payload1, must be serialised into it
        /// separately.
        /// </summary>
        public string payload { get; set; }
    }
    public  class Payload1
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string userName { get; set; }
        public string materialCode { get; set; }
        public string carCode { get; set; }
        public string collection { get; set; }
        public string recordDate { get; set; }
        public int qty { get; set; }
        public string containerCode { get; set; }
        /// <summary>
        /// A single object, not a list.
        /// </summary>
        public IdentificationListItem identification { get; set; }
        public List<TagDataVOListItem> tagDataVOList { get; set; }
    }
    public class IdentificationListItem
    {
        public string identification { get; set; }
        public string qualityStatus { get; set; }
    }
    public class TagDataVOListItem
    {
        public string tagCode { get; set; }
        public string tagValue { get; set; }
        public string tagTime { get; set; }
        public string tagCalculateResult { get; set; }
        public string tagRemark { get; set; }
    }

    /// <summary>
    /// Base response; RequestResult&lt;T&gt; and RequestResultList&lt;T&gt; add a Result to it.
    /// Here code is a string, not a number.
    /// </summary>
    public class MesResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        public bool success { get; set; }
    }
    public class MesResponseSingle
    {
        public string code { get; set; }
        public string message { get; set; }
        public bool success { get; set; }
        /// <summary>
        /// Adds category to the basic response fields.
        /// </summary>
        public string category { get; set; }
    }
    /// <summary>
    /// Unlike MesResponseOut, this class has no top-level message, so per-item text comes only from
    /// each row.
    /// </summary>
    public class MesResponseIn
    {
        public List<RowsItemIn> rows { get; set; }
        public bool success { get; set; }
        public int total { get; set; }
    }
    public class RowsItemIn
    {
        public string code { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public string identification { get; set; }
        public string containerCode { get; set; }
        public string qualityStatus { get; set; }
        public string category { get; set; }
        /// <summary>
        /// Only inbound rows carry this field.
        /// </summary>
        public string moveInErrorInfo { get; set; }
    }


    public class MesResponseOut
    {
        public List<RowsItemOut> rows { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public int total { get; set; }
    }
    public class RowsItemOut
    {
        public string code { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public string identification { get; set; }
        public string containerCode { get; set; }
        public string qualityStatus { get; set; }
        public string category { get; set; }
    }
    public class MaterialMesRespons
    {
        public List<Row> rows { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public int total { get; set; }
    }
    public class Row
    {
        public string materialLotCode { get; set; }
        public string materialCode { get; set; }
        public string materialName { get; set; }
        /// <summary>
        /// qty is read as a string, while primaryUomQty is a double.
        /// </summary>
        public string qty { get; set; }
        public double primaryUomQty { get; set; }
        public string lot { get; set; }
        /// <summary>
        /// Typed as object, so it accepts any JSON value; lineNum and primaryUomQty1 below work the
        /// same way.
        /// </summary>
        public object shelfLifeToDate { get; set; }
        public string materialId { get; set; }
        public int sequence { get; set; }
        public string materialLotId { get; set; }
        public string workCellId { get; set; }
        public string unbindingJudgment { get; set; }
        public object lineNum { get; set; }
        public object primaryUomQty1 { get; set; }
    }

    public class MesResponseLogin
    {
        /// <summary>
        /// Each row pairs a user name with a permission level.
        /// </summary>
        public List<RowsItemLogin> rows { get; set; }
        public string code { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public string category { get; set; }
        public int total { get; set; }
    }
    public class RowsItemLogin
    {
        public string username { get; set; }
        public string permissionLevel { get; set; }
    }
    public class RequestResult<T> : MesResponse
    {
        /// <summary>
        /// Typed payload on top of the MesResponse fields.
        /// </summary>
        public T Result { get; set; }
    }
    public class RequestResultList<T> : MesResponse
    {
        public List<T> Result { get; set; }
    }
    /// <summary>
    /// Uses PascalCase property names, unlike the camelCase used by the other classes.
    /// </summary>
    public class BatteryResult
    {
        public string Identification { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
    public class UploadAlarmParam
    {
        public string siteCode { get; set; }
        public string lineCode { get; set; }
        public string equipNum { get; set; }
        public string materialCode { get; set; }
        public string userName { get; set; }
        public string recordDate { get; set; }
        public string guid { get; set; }
        public string seatId { get; set; }
        /// <summary>
        /// Each item's start and end times are strings formatted by the caller.
        /// </summary>
        public List<AlarmLineListItem> alarmLineList { get; set; }
    }
    public class AlarmLineListItem
    {
        public string alarmEndTime { get; set; }
        public string alarmType { get; set; }
        public string alarmName { get; set; }
        public string alarmStartTime { get; set; }
        public string faultCode { get; set; }
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly. Its property names
    /// are snake_case.
    /// </summary>
    class UploadDeviceCollectData
    {
        public string appid { get; set; }
        public List<Collect_code_value_list> collect_code_value_list { get; set; }
        /// <summary>
        /// 收集时长
        /// </summary>
        public long collect_time { get; set; }
        public string device_code { get; set; }
    }

  

    public class Collect_code_value_list
    {
        /// <summary>
        /// The code is an int while its value is a string, so numeric readings such as float
        /// samples must be turned into text.
        /// </summary>
        public int target_code { get; set; }
        public string target_value { get; set; }
        public string target_value_tag { get; set; }
    }


    public class UploadDeviceCollectDataResult
    {
        /// <summary>
        /// Reports an int status instead of a success flag.
        /// </summary>
        public int status { get; set; }
        public Data data { get; set; }
        public string message { get; set; }
    }



    /// <summary>
    /// Has no members, so Newtonsoft.Json's default settings drop any fields inside the response's
    /// data object when reading it.
    /// </summary>
    public class Data
    {
    }



    //电表数据
    public class WattrMeter
    {
        public string siteCode { get; set; }//String 必需 基地Code
        public string lineCode { get; set; }//String 必需 线体Code
        public string equipNum { get; set; }//String 必需 设备号
        public string electricMeterNum { get; set; }//String 必需 电表号
        public string userName { get; set; }//String 必需 操作人
        public string specName { get; set; }//String 必需 规格编码
        public string recordDate { get; set; }//String 必需 记录时间
        public Decimal? accumulatedElectricity { get; set; }//Number 必需 累计电量
        /// <summary>
        /// These readings are nullable decimals; an unset reading serialises as null unless the
        /// serializer is set to skip nulls.
        /// </summary>
        public Decimal? phaseVoltageA { get; set; }//Number 非必需 A相电压
        public Decimal? phaseVoltageB { get; set; }//Number 非必需 B相电压
        public Decimal? phaseVoltageC { get; set; }//Number 非必需 C相电压
        public Decimal? phaseCurrentA { get; set; }//Number 非必需 A相电流
        public Decimal? phaseCurrentB { get; set; }//Number 非必需 B相电流
        public Decimal? phaseCurrentC { get; set; }//Number 非必需 C相电流
        public Decimal? phasePowerA { get; set; }//Number 非必需 A相功率
        public Decimal? phasePowerB { get; set; }//Number 非必需 B相功率
        public Decimal? phasePowerC { get; set; }//Number 非必需 C相功率
        public Decimal? activePower { get; set; }//Number 非必需 有功功率
        public Decimal? powerFactor { get; set; }//Number 非必需 功率因素
        public Decimal? pt { get; set; }//Number 非必需 PT
        public Decimal? ct { get; set; }//Number 非必需 CT

    }
}
