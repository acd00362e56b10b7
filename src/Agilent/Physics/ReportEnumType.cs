namespace Agilent.Physics
{
    /// <summary>
    /// The keys of HadsErrorBuilder's report catalogue.
    /// </summary>
    public enum ReportEnumType
    {
        RequiredBoardNotDetected,
        InvalidOption,
        InvalidModel,
        SequenceError,
        SacqStatusUnknown,
        RequiredHardwareUnavailable,
        DmaTimeout,
        ValueOutOfRange,
        I_O_Error,
        InvalidParam,
        FifoOverload,
        EarlySweepEnd,
        AdcOverload,
        LoUnlock,
        ConstReqAssembFound,
        ConstBindFailure,
        ConstInitError,
        ShutdownError,
        AlignLowInOverload,
        AlignHighInOverload,
        AlignInfo,
        AlignWarning,
        AlignError,
        RequiredLockNotAcquired,
        NumPointsExceedsLimit,
        OperationAborted,
        ArbSizeLimit,
        MechAttenAttrition,
        PreInitError,
        AmplitudeCorrectionExceeded,
        UnexpectedFpgaVersion,
        DataAccess,
        ConstUnlicensedResource,
        ConstInvalidXml,
        UnavailableDueToReceiver,
        UnavailableDueToSource,
        /// <summary>
        /// A schema problem in a manager file. It shares the value of ConstInvalidXml and so reads
        /// that catalogue entry.
        /// </summary>
        XmlValidation = ConstInvalidXml
    }
}
