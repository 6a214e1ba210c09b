namespace ValnoRa.ZenmeNix.BioTools {
    
    
    /// <summary>
    /// Biometric status.
    /// </summary>
    public enum BiometricStatus
    {

        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Ok
        /// </summary>
        Ok = 1,

        /// <summary>
        /// Canceled
        /// </summary>
        Canceled = 2,

        /// <summary>
        /// Timeout
        /// </summary>
        Timeout = 3,

        /// <summary>
        /// SourceMissing
        /// </summary>
        SourceMissing = 9,

        /// <summary>
        /// CleaningNeeded
        /// </summary>
        CleaningNeeded = 10,

        /// <summary>
        /// ObjectsNotRemoved
        /// </summary>
        ObjectsNotRemoved = 20,

        /// <summary>
        /// ObjectMissing
        /// </summary>
        ObjectMissing = 21,

        /// <summary>
        /// ObjectNotFound
        /// </summary>
        ObjectNotFound = 22,

        /// <summary>
        /// TooFewObjects
        /// </summary>
        TooFewObjects = 23,

        /// <summary>
        /// TooManyObjects
        /// </summary>
        TooManyObjects = 24,

        /// <summary>
        /// BadObjectSequence
        /// </summary>
        BadObjectSequence = 25,

        /// <summary>
        /// SpoofDetected
        /// </summary>
        SpoofDetected = 30,

        /// <summary>
        /// BadObject
        /// </summary>
        BadObject = 40,

        /// <summary>
        /// BadDynamicRange
        /// </summary>
        BadDynamicRange = 41,

        /// <summary>
        /// BadExposure
        /// </summary>
        BadExposure = 42,

        /// <summary>
        /// BadSharpness
        /// </summary>
        BadSharpness = 43,

        /// <summary>
        /// TooNoisy
        /// </summary>
        TooNoisy = 44,

        /// <summary>
        /// BadContrast
        /// </summary>
        BadContrast = 45,

        /// <summary>
        /// BadLighting
        /// </summary>
        BadLighting = 46,

        /// <summary>
        /// Occlusion
        /// </summary>
        Occlusion = 47,

        /// <summary>
        /// BadPose
        /// </summary>
        BadPose = 48,

        /// <summary>
        /// TooFewFeatures
        /// </summary>
        TooFewFeatures = 49,

        /// <summary>
        /// TooSoft
        /// </summary>
        TooSoft = 51,

        /// <summary>
        /// TooHard
        /// </summary>
        TooHard = 52,

        /// <summary>
        /// BadPosition
        /// </summary>
        BadPosition = 60,

        /// <summary>
        /// TooNorth
        /// </summary>
        TooNorth = 61,

        /// <summary>
        /// TooEast
        /// </summary>
        TooEast = 62,

        /// <summary>
        /// TooSouth
        /// </summary>
        TooSouth = 63,

        /// <summary>
        /// TooWest
        /// </summary>
        TooWest = 64,

        /// <summary>
        /// TooClose
        /// </summary>
        TooClose = 65,

        /// <summary>
        /// TooFar
        /// </summary>
        TooFar = 66,

        /// <summary>
        /// BadSpeed
        /// </summary>
        BadSpeed = 70,

        /// <summary>
        /// TooSlow
        /// </summary>
        TooSlow = 71,

        /// <summary>
        /// TooFast
        /// </summary>
        TooFast = 72,

        /// <summary>
        /// BadSize
        /// </summary>
        BadSize = 80,

        /// <summary>
        /// TooShort
        /// </summary>
        TooShort = 81,

        /// <summary>
        /// TooLong
        /// </summary>
        TooLong = 82,

        /// <summary>
        /// TooNarrow
        /// </summary>
        TooNarrow = 83,

        /// <summary>
        /// TooWide
        /// </summary>
        TooWide = 84,

        /// <summary>
        /// TooSkewed
        /// </summary>
        TooSkewed = 91,

        /// <summary>
        /// WrongDirection
        /// </summary>
        WrongDirection = 92,

        /// <summary>
        /// WrongHand
        /// </summary>
        WrongHand = 93,

        /// <summary>
        /// TooFewSamples
        /// </summary>
        TooFewSamples = 100,

        /// <summary>
        /// IncompatibleSamples
        /// </summary>
        IncompatibleSamples = 101,

        /// <summary>
        /// SourceNotFound
        /// </summary>
        SourceNotFound = 501,

        /// <summary>
        /// IncompatibleSource
        /// </summary>
        IncompatibleSource = 502,

        /// <summary>
        /// IdNotFound
        /// </summary>
        IdNotFound = 601,

        /// <summary>
        /// DuplicateId
        /// </summary>
        DuplicateId = 602,

        /// <summary>
        /// MatchNotFound
        /// </summary>
        MatchNotFound = 610,

        /// <summary>
        /// DuplicateFound
        /// </summary>
        DuplicateFound = 611,

        /// <summary>
        /// Conflict
        /// </summary>
        Conflict = 612,

        /// <summary>
        /// InvalidOperations
        /// </summary>
        InvalidOperations = 900,

        /// <summary>
        /// InvalidId
        /// </summary>
        InvalidId = 901,

        /// <summary>
        /// InvalidQuery
        /// </summary>
        InvalidQuery = 902,

        /// <summary>
        /// InvalidPropertyValue
        /// </summary>
        InvalidPropertyValue = 903,

        /// <summary>
        /// InvalidFieldValue
        /// </summary>
        InvalidFieldValue = 904,

        /// <summary>
        /// InvalidSampleResolution
        /// </summary>
        InvalidSampleResolution = 905,

        /// <summary>
        /// OperationNotSupported
        /// </summary>
        OperationNotSupported = 990,

        /// <summary>
        /// OperationNotActivated
        /// </summary>
        OperationNotActivated = 991,

        /// <summary>
        /// SourceError
        /// </summary>
        SourceError = 996,

        /// <summary>
        /// CaptureError
        /// </summary>
        CaptureError = 997,

        /// <summary>
        /// CommunicationError
        /// </summary>
        CommunicationError = 998,

        /// <summary>
        /// InternalError
        /// </summary>
        InternalError = 999
    }
}
