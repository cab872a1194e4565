// Stand-in for the host program's common types (Common.*): log, parameter and colour enums, and the set-up step parameter.
using System;

namespace Common.Log
{
    public enum ErrLevel
    {
        Info,
        Error
    }

    public class MsgInfo
    {
        public string Caption { get; set; }
        public string Content { get; set; }
        public ErrLevel ErrLevel { get; set; }
    }

    /// <summary>
    /// 日志，一条一行写到标准错误
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(MsgInfo msg)
        {
            Console.Error.WriteLine("[{0}] {1}: {2}", msg.ErrLevel, msg.Caption, msg.Content);
        }
    }
}

namespace Common.Params
{
    public enum ReceiverParamEnum
    {
        blankTime1,
        blankTime2,
        rowChangPointEndLab,
        rowCtrlEnd
    }
}

namespace Common.Public.Enums
{
    public enum RGBType
    {
        rn,
        gn,
        bn,
        bFINTonEN
    }
}

namespace Common.SmartSetting.CommonData
{
    /// <summary>
    /// 自动流程步骤参数
    /// </summary>
    public class AutoSetStepParam
    {
    }
}
