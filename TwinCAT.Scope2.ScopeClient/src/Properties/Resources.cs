/*
 * Provides lazy access to localized message strings embedded in this assembly, one read-only
 * static property per resource key. The `ResourceManager` property builds a single
 * `ResourceManager` the first time it is read and keeps it in a static field. Each string property
 * asks that manager for the key matching its own name, using whatever culture is stored through
 * `Culture`. No lookup result is stored, so every read goes back to the manager and reflects the
 * culture set at that moment. No instance state exists; all data lives in the two static fields.
 */
namespace TwinCAT.Scope2.ScopeClient.Properties {
    /// <summary>
    /// With this attribute the debugger treats the members as non-user code, so with Just My Code
    /// enabled, stepping passes over these getters instead of entering each one.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        
        /// <summary>
        /// Stays null until `ResourceManager` is first read, then holds the one manager that every
        /// string property below goes through.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null unless `Culture` is assigned; a null culture makes each `GetString` call below use
        /// the current thread's UI culture at the moment of the call.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Members are all static, so an instance made through this constructor carries no data and
        /// changes nothing.
        /// </summary>
        internal Resources() {
        }
        /// <summary>
        /// Marked Advanced so editors may hide it from completion lists, while code in the assembly
        /// can still call it directly.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // `ReferenceEquals` compares the reference itself, so no `==` overload on the
                // manager type takes part in the null test.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name has to equal the manifest name of the embedded resources in
                    // this assembly; if the namespace or resource file were renamed without
                    // changing this text, `GetString` would throw
                    // `MissingManifestResourceException` when no resources can be found.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TwinCAT.Scope2.ScopeClient.Properties.Resources", typeof(Resources).Assembly);
                    // From here on, the null test above fails and this same manager is returned on
                    // every later read.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Like `ResourceManager`, this is hidden from completion lists in some editors but fully
        /// usable inside the assembly.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // Being static, a value set here applies to every string property of this class for
            // all callers, not only the code that set it.
            set {
                resourceCulture = value;
            }
        }
        /// <summary>
        /// Key text and property name are written alike here and throughout; `ResourceManager`
        /// matches keys case-sensitively by default, so renaming only one side makes the getter
        /// return null instead of a message.
        /// </summary>
        internal static string Exception_ErrorCode_AddChannelFailed {
            get {
                // Culture fallback runs inside `GetString`: with `Culture` set to de-DE, it tries
                // the de-DE resources, then de, then the neutral resources built into this
                // assembly, and returns null only if the key is missing from all of them.
                return ResourceManager.GetString("Exception_ErrorCode_AddChannelFailed", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ArgumentNull {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ArgumentNull", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ArrayTypeIsNotSupported {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ArrayTypeIsNotSupported", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ChannelHandleNotFound {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ChannelHandleNotFound", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ChannelInvalidDatatype {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ChannelInvalidDatatype", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ChannelInvalidOperation {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ChannelInvalidOperation", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ChannelInvalidParameter {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ChannelInvalidParameter", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ChannelInvalidSampleTime {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ChannelInvalidSampleTime", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ChannelNotConnected {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ChannelNotConnected", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ChannelNotReachable {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ChannelNotReachable", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ChannelStillConnected {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ChannelStillConnected", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter here, it performs a fresh lookup on each read, so a change to
        /// `Culture` between two reads can give two different strings for the same key.
        /// </summary>
        internal static string Exception_ErrorCode_ClientInvalidParameter {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ClientInvalidParameter", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ClientStateInvalid {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ClientStateInvalid", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ConnectServerFailed {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ConnectServerFailed", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns text only; nothing in this class checks any data path or raises an exception, so
        /// callers decide when this message is used.
        /// </summary>
        internal static string Exception_ErrorCode_DataPathEmpty {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_DataPathEmpty", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_DataPathInvalid {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_DataPathInvalid", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_DataTypeNotSupported {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_DataTypeNotSupported", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_DisconnectOnOperation {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_DisconnectOnOperation", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key and property keep the spelling `ToBig`; code that looks up this message by string
        /// must use that exact spelling.
        /// </summary>
        internal static string Exception_ErrorCode_DisplayWidthToBig {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_DisplayWidthToBig", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_DisplayWidthToSmall {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_DisplayWidthToSmall", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_GroupDisplayStopt {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_GroupDisplayStopt", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_LocalScopeServerNotFound {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_LocalScopeServerNotFound", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_NoElementConnected {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_NoElementConnected", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looked up in the same way as the failure messages; this class holds no separate handling
        /// for a no-error case.
        /// </summary>
        internal static string Exception_ErrorCode_NoError {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_NoError", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_OrderedDataError {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_OrderedDataError", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ResolutionToBig {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ResolutionToBig", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ResolutionToSmall {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ResolutionToSmall", resourceCulture);
            }
        }
        
        /// <summary>
        /// The message is plain text with no values filled in here; any range or count that callers
        /// show must be added by their own code.
        /// </summary>
        internal static string Exception_ErrorCode_SamplesPerFrameOutOfRange {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_SamplesPerFrameOutOfRange", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_SaveDataFailed {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_SaveDataFailed", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ScopeServerNotFound {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ScopeServerNotFound", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_SendGroupLiveMode {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_SendGroupLiveMode", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ServerInvalidProductLevel {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ServerInvalidProductLevel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Spelled `OutOff` in both the property and the key, so the two stay matched as long as
        /// both keep that spelling.
        /// </summary>
        internal static string Exception_ErrorCode_ServerOutOffMemory {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ServerOutOffMemory", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ServerResponse {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ServerResponse", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ServerStateInvalid {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ServerStateInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        /// Triggering the first read of any property, this one included, creates the shared manager
        /// if no earlier read has done so.
        /// </summary>
        internal static string Exception_ErrorCode_ServerTimeDiverge {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ServerTimeDiverge", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ServerWorkfolderNotFound {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ServerWorkfolderNotFound", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ServerWorkfolderToSmall {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ServerWorkfolderToSmall", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_ServerWrongResponse {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_ServerWrongResponse", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_SetRecordModeFailed {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_SetRecordModeFailed", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_StartRecordFailed {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_StartRecordFailed", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_StopRecordFailed {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_StopRecordFailed", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_SubRecordMaximumReached {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_SubRecordMaximumReached", resourceCulture);
            }
        }
        
        /// <summary>
        /// Spelled `Symbolname` in one word; the resource key must use the same case and spelling
        /// for the lookup to succeed.
        /// </summary>
        internal static string Exception_ErrorCode_SymbolnameNotFound {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_SymbolnameNotFound", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_SystemStateInvalid {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_SystemStateInvalid", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_TargetNotConnected {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_TargetNotConnected", resourceCulture);
            }
        }
        
        /// <summary>
        /// `TimeOut`, `TimeoutOnReceive` and `TimeOutOnServerStatus` differ in case; because the
        /// lookup is case-sensitive, each maps to its own key and none stands in for another.
        /// </summary>
        internal static string Exception_ErrorCode_TimeOut {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_TimeOut", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_TimeoutOnReceive {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_TimeoutOnReceive", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_TimeOutOnServerStatus {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_TimeOutOnServerStatus", resourceCulture);
            }
        }
        
        internal static string Exception_ErrorCode_TimeValueOutOffRange {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_TimeValueOutOffRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns null, not an exception, if the key has been removed from every resource set
        /// while the manifest resources themselves still load.
        /// </summary>
        internal static string Exception_ErrorCode_UnknownError {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_UnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key and property both read `Unkown`; adding a correctly spelled key without renaming
        /// this getter would leave this property returning null.
        /// </summary>
        internal static string Exception_ErrorCode_UnkownNotification {
            get {
                return ResourceManager.GetString("Exception_ErrorCode_UnkownNotification", resourceCulture);
            }
        }
    }
}
