/*
 * Declares three enumerations used by synthetic transaction steps: the verbs a step can carry, the
 * operators Equals, Left and Contains for matching a section, and the kinds of tag attribute. None
 * of them sets explicit numbers, so each member's value comes from its position.
 */
using System.Web;

using MivoRia.Common.Core.Objects;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Values count up from zero in declaration order. Inserting or reordering members changes the
    /// number of every later member for anything that stores or casts this type as an integer.
    /// </summary>
    public enum SyntheticTransactionVerb
    {
        /// <summary>
        /// Because Unknown is first, it is value 0, which is what default(SyntheticTransactionVerb)
        /// and any unassigned field of this type hold.
        /// </summary>
        Unknown,
        Assert,
        AssertData,
        AssertHttpResponseCode,
        AssertHttpResponseHeader,
        AssertNotHttpResponseCode,
        AssertNotHttpResponseHeader,
        Click,
        ClickAndWait,
        Comment,
        ConfigOverride,
        DynamicStepOnNewPage,
        Exec,
        ExecAndWait,
        IgnoreDocComplete,
        IgnoreErrors,
        LoadUrl,
        Navigate,
        NoLog,
        OpenWhile,
        SelectIndex,
        SendClick,
        SendClickAndWait,
        SendCommand,
        SendCommandAndWait,
        SendData,
        SendDataAndWait,
        SendKeyDown,
        SendKeyDownAndWait,
        SendKeyPress,
        SendKeyPressAndWait,
        SendKeyUp,
        SendKeyUpAndWait,
        SendMouseDown,
        SendMouseDownAndWait,
        SendMouseUp,
        SendMouseUpAndWait,
        SendPing,
        SetHeader,
        SetHeaderAll,
        SetIndicator,
        SetInnerText,
        SetInnerHtml,
        SetNavigatePostData,
        SetResponseCode,
        SetResponseHeader,
        SetStepName,
        SetTracepoint,
        SetValue,
        Sleep,
        StartNewStep,
        StoreGlobalVariable,
        StoreScriptVariable,
        StoreVariable,
        StopTest,
        SubmitForm,
        UploadFile,
        Var,
        Verify,
        VerifyHttpResponseCode,
        VerifyHttpResponseHeader,
        VerifyNotHttpResponseCode,
        VerifyNotHttpResponseHeader,
        WaitForNoRequest,
        WaitForUrl
    };

    public enum SyntheticTransactionStepItemSectionOperator
    {
        /// <summary>
        /// Equals is value 0, so an unassigned field of this type reads as Equals.
        /// </summary>
        Equals,
        Left,
        Contains
    }

    public enum SyntheticTransactionStepItemTagAttributeType
    {
        /// <summary>
        /// Unknown is value 0 and is therefore the default for this type.
        /// </summary>
        Unknown,
        TagId,
        TagName,
        TagOther
    }
}
