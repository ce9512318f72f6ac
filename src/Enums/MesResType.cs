/*
 * Result and upload-type codes for MES calls; each member carries a Chinese Description label, and
 * UnKnow's 99999 lies well outside the 1–4 codes.
 */
using System.ComponentModel;

namespace CyleRa.MES.Enums
{
    public enum MesResType
    {
        [Description("停线")]
        A = 1,
        [Description("排出")]
        B = 2,
        [Description("警示")]
        C = 3,
        [Description("OK值")]
        D = 4,

        [Description("未知的结果")]
        UnKnow = 99999

    }

    /// <summary>
    /// Each Description text is the same as the member's own name.
    /// </summary>
    public enum MesUploadType
    {
        [Description("DZ")]
        DZ = 1,
        [Description("ZZ")]
        ZZ = 2,
        [Description("DD")]
        DD = 3
    }
}
