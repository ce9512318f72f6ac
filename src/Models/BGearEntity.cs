/*
 * Carries one cell's data for check-out and result upload: its barcode, its result, a remark, a
 * test time kept as text, Futou as an integer, and the text results or NG reasons of several CCD
 * inspections. Every member is a plain settable property, with no checks or defaults of its own.
 */
namespace CyleRa.Models
{
    /// <summary>
    /// 电芯数据，出站与结果上传使用
    /// </summary>
    public class BGearEntity
    {
        public string BarCode { get; set; }
        public string Result { get; set; }
        public string Remark { get; set; }
        public string TestTime { get; set; }
        /// <summary>
        /// 复测次数
        /// </summary>
        public int Futou { get; set; }
        public string CCDBottomFillet25DInspectionResult { get; set; }
        public string CCDNegativeTerminalWeldingZone2DInspectionNGReasons { get; set; }
        public string CCDTerminalPost2DInspectionNGReasons { get; set; }
        public string CCDPositiveTerminaJYQ2DInspectionNGReasons { get; set; }
        public string CCDNegativeTerminaJYQ2DInspectionNGReasons { get; set; }
        public string CCDCoverPlate2DInspectionNGReasons { get; set; }
        public string CCDCylindricalSurface25DInspectionResult { get; set; }
    }
}
