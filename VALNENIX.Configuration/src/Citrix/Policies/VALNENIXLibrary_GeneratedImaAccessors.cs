/*
 * Defines numeric code sets for policy values and ImaAccessors, a settings class built on
 * Common.PolicySettingsBase whose read-only properties each fetch one policy value by name through
 * FindSetting. Each property carries a PolicySettingAttribute giving its policy path, default,
 * refresh phase and stored value name. One shared instance is reached through Settings once
 * Initialize has run, and the public constructors build separate instances for a given session or
 * a chosen locking and caching mode. Every bool property reads an int and treats any nonzero value
 * as true.
 */
using System;
using Common = Citrix.GroupPolicy.Accessors;

namespace Citrix.Policies {

/// <summary>
/// Connection access modes stored as 1 to 3. C# lets an enum variable hold an unnamed number, so
/// code that switches over a read value needs a default branch.
/// </summary>
public enum AccessControlEnum {
    CagOnly=3,
    CagWiPna=2,
    Any=1
}

/// <summary>
/// Sunday is 0 and Saturday is 6, the same numbering as System.DayOfWeek, so a cast between the two
/// keeps the day.
/// </summary>
public enum DayOfTheWeek {
    Friday=5,
    Monday=1,
    Saturday=6,
    Sunday=0,
    Thursday=4,
    Tuesday=2,
    Wednesday=3
}

/// <summary>
/// Stored as 1 to 3; the policy default is 1 (no CPU utilization management).
/// </summary>
public enum EnumCPUMgmtServerLevels {
    Fair_sharing_of_CPU_between_sessions=2,
    No_CPU_utilization_management=1,
    Preferential_Load_Balancing=3
}

/// <summary>
/// Platinum is 0, which is also default(EnumProductFeature), so an unset field of this type reads
/// as Platinum.
/// </summary>
public enum EnumProductFeature {
    Advanced=2,
    Enterprise=1,
    Platinum=0
}

/// <summary>
/// XenApp_CCU is 0, so it is both the policy default and default(EnumProductModel).
/// </summary>
public enum EnumProductModel {
    XenApp_CCU=0,
    XenDesktop_Concurrent_Server=1,
    XenDesktop_User_Device=2
}

/// <summary>
/// Selects which of the day-of-week or day-of-month settings applies; 0 means optimization runs
/// only at startup.
/// </summary>
public enum OptimizationIntervalTypes {
    Daily=1,
    Day_of_month=3,
    Day_of_week=2,
    Only_at_startup_time=0
}

/// <summary>
/// Here each value equals its minute count, so 60 means 60 minutes and 0 turns the logon block off;
/// RebootWarningStart and RebootWarningInterval do not follow this rule.
/// </summary>
public enum RebootDisableLogonStart {
    Disable10MinutesBeforeReboot=10,
    Disable15MinutesBeforeReboot=15,
    Disable30MinutesBeforeReboot=30,
    Disable5MinutesBeforeReboot=5,
    Disable60MinutesBeforeReboot=60,
    DoNotDisableLogonsBeforeReboot=0
}

/// <summary>
/// Values are indexes 0 to 4, not minutes: Every15Minutes is stored as 4, so a consumer must map
/// the index to a duration rather than use the number directly.
/// </summary>
public enum RebootWarningInterval {
    Every10Minutes=3,
    Every15Minutes=4,
    Every1Minute=0,
    Every3Minutes=1,
    Every5Minutes=2
}

/// <summary>
/// Values are indexes, not minutes: Start60MinutesBeforeReboot is stored as 4 while
/// RebootDisableLogonStart uses 60 for the same span.
/// </summary>
public enum RebootWarningStart {
    Start10MinutesBeforeReboot=1,
    Start15MinutesBeforeReboot=2,
    Start30MinutesBeforeReboot=3,
    Start5MinutesBeforeReboot=0,
    Start60MinutesBeforeReboot=4
}

/// <summary>
/// Stored as 1 to 3 with Normal (2) as the policy default.
/// </summary>
public enum SessionPriorities {
    High=3,
    Low=1,
    Normal=2
}

/// <summary>
/// Each getter passes its own property name to FindSetting; the attribute above it supplies the
/// path, default and phase the base class presumably uses to register the value.
/// </summary>
public class ImaAccessors : Common.PolicySettingsBase {
    /// <summary>
    /// Null until Initialize runs; only the static Initialize methods assign it, since the setter
    /// is private.
    /// </summary>
    public static ImaAccessors Settings {
        get;
        private set;
    }

    /// <summary>
    /// Same as Initialize(false): the shared instance keeps the base class caching mode.
    /// </summary>
    public static void Initialize() {
        ImaAccessors.Initialize(false);
    }

    public static void Initialize(bool preload) {
        // Allows a single shared instance per process; a second call throws instead of replacing
        // Settings, so callers must catch or check Settings first.
        if (ImaAccessors.Settings != null) {
            throw new System.InvalidOperationException("ImaAccessors.Initialize called repeatedly");
        }
        // Settings is assigned before Init runs, so if Init throws, Settings stays non-null and a
        // later Initialize call throws InvalidOperationException instead of retrying.
        ImaAccessors.Settings = new ImaAccessors();
        if (preload) {
            // Caching must be set before Init, which is why the private constructor does not call
            // Init itself.
            ImaAccessors.Settings.Caching = Common.CacheSetting.PreLoad;
        }
        // Init is called only after the caching choice above, so it sees PreLoad when preload is
        // true.
        ImaAccessors.Settings.Init();
    }
    /// <summary>
    /// Builds an independent instance bound to one session; it is not stored in Settings, so the
    /// caller owns it and its lifetime.
    /// </summary>
    public ImaAccessors(int sessionId) {
        // ExplicitSession is set before base.Init so initialization reads values for that session.
        this.ExplicitSession = sessionId;
        base.Init();
    }

    /// <summary>
    /// Locking and caching are both assigned before base.Init so the instance starts in the
    /// requested modes.
    /// </summary>
    public ImaAccessors(Common.LockSetting locking, Common.CacheSetting caching) {
        base.Locking = locking;
        base.Caching = caching;
        base.Init();
    }

    /// <summary>
    /// Used only by Initialize; it skips Init so the caching mode can be changed before
    /// initialization.
    /// </summary>
    private ImaAccessors() {
    }
    
    // Setting: Connection Access Controls
    [PolicySettingAttribute(Path="IMA\\\\Connection Access Controls", Default=AccessControlEnum.Any, Phase = Phase.FirstRefresh, Value="AccessControl")]
    public AccessControlEnum ConnectionAccessControl {
        // FindSetting converts the stored value to the enum type; with no policy value the
        // attribute default is Any (1).
        get { return FindSetting<AccessControlEnum>("ConnectionAccessControl"); }
    }
    // Setting: Check user logon limit against all servers
    [PolicySettingAttribute(Path="IMA\\\\Connection Limits", Default=false, Phase = Phase.FirstRefresh, Value="AdminCheck")]
    public bool AdminCheck {
        // A stored 0 gives false and any other int gives true, for example 1 or -1.
        get { return (FindSetting<int>("AdminCheck") != 0); }
    }

    // Setting: Log user logon limit denials
    [PolicySettingAttribute(Path="IMA\\\\Connection Limits", Default=false, Phase = Phase.FirstRefresh, Value="LogonLimitLogging")]
    public bool LogonLimitLogging {
        get { return (FindSetting<int>("LogonLimitLogging") != 0); }
    }

    // Setting: Set user logon limit
    [PolicySettingAttribute(Path="IMA\\\\Connection Limits", Default=System.Int32.MaxValue, Phase = Phase.FirstRefresh, Value="UserSessionLimit")]
    public int UserSessionLimit {
        // The default is int.MaxValue, the largest value an int can hold.
        get { return FindSetting<int>("UserSessionLimit"); }
    }

    // Setting: VALNENIX service in use
    [PolicySettingAttribute(Path="IMA", Default=true, Phase = Phase.FirstRefresh, Value="ValnenixEnabled")]
    public bool ValnenixEnabled {
        // Defaults to true, unlike most bool settings here; AdConfigurationManager.ReadTests
        // copies this value into its enabled flag on every refresh.
        get { return (FindSetting<int>("ValnenixEnabled") != 0); }
    }

    // Setting: Health monitoring tests and configuration
    [PolicySettingAttribute(Path="IMA", Default="<HMRTests xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www." +
        "w3.org/2001/XMLSchema' version='0'><Tests><Test name='Citrix IMA Service test' file='Citrix" +
        "\\IMATest.exe' description='__Internal_IMAServiceTest__' interval='60' thresh" +
        "old='5' allowRunningCustomHmrTests='true' timeout='60' recoveryAction='Alert" +
        "Only' /><Test name='Logon Monitor Test' file='Citrix\\LogonMonitor.dll' argume" +
        "nts='/SessionTime:5 /SessionThreshold:50 /SampleInterval:600' description='__In" +
        "ternal_LogonMonitorTest__' interval='1' threshold='5' allowRunningCustomHmrTes" +
        "ts='true' timeout='1' recoveryAction='AlertOnly' /><Test name='Ticketing test" +
        "' file='Citrix\\RequestTicket.exe' description='__Internal_XMLServiceTest__' i" +
        "nterval='60' threshold='5' allowRunningCustomHmrTests='true' timeout='60' re" +
        "coveryAction='RemoveServerFromLoadBalancing' /><Test name='Terminal Services te" +
        "st' file='Citrix\\CheckTermSrv.exe' description='__Internal_RDSServiceTest__' in" +
        "terval='60' threshold='5' allowRunningCustomHmrTests='true' timeout='30' reco" +
        "veryAction='AlertOnly' /></Tests></HMRTests>", Phase = Phase.FirstRefresh, Value="HealthMonitoringAndReporting")]
    public string HealthMonitoringAndReporting {
        // The default is an HMRTests XML document listing four tests, each with file, interval,
        // threshold, timeout and recoveryAction attributes; the literal is split mid-word across
        // concatenated pieces, which C# joins into one constant. ReadTests deserializes whatever
        // string this returns, and if that fails it returns with no tests loaded.
        get { return FindSetting<string>("HealthMonitoringAndReporting"); }
    }

    // Setting: Set maximum allowable percentage of unavailable servers
    [PolicySettingAttribute(Path="Health Monitoring and Recovery", Default=10, Phase = Phase.FirstRefresh, Value="MaxPercentServersOffline")]
    public int MaxPercentServersOffline {
        get { return FindSetting<int>("MaxPercentServersOffline"); }
    }
    // Setting: Effective CPU management policy
    [PolicySettingAttribute(Path="IMA\\\\Configure Maloo CPU\\\\CPU Utilization Management", Default=EnumCPUMgmtServerLevels.No_CPU_utilization_management, Phase = Phase.FirstRefresh, Value="CpuMgmtServerLevel")]
    public EnumCPUMgmtServerLevels CpuMgmtServerLevel {
        // Read under a longer policy path than the other IMA settings, but the lookup key is still
        // the property name.
        get { return FindSetting<EnumCPUMgmtServerLevels>("CpuMgmtServerLevel"); }
    }

    // Setting: Excludes applications from Memory Optimization
    [PolicySettingAttribute(Path="IMA\\\\Configure Maloo DLL\\\\Exclude Applications", Default=new String[] {
            ""}, Phase = Phase.FirstRefresh, Value="MemoryOptimizationAppExclusionList")]
    public System.Collections.Generic.IEnumerable<String> MemoryOptimizationAppExclusionList {
        // The default is an array holding one empty string, not an empty sequence, so enumerating
        // the default yields a single "" entry that callers must skip or tolerate.
        get { return FindSetting<System.Collections.Generic.IEnumerable<String>>("MemoryOptimizationAppExclusionList"); }
    }

    // Setting: Enable / Disable reclaiming of memory used by processes terminated by application switching
    [PolicySettingAttribute(Path="IMA\\\\Configure Maloo DLL\\\\Exclude Applications", Default=false, Phase = Phase.FirstRefresh, Value="MemoryOptimizationEnabled")]
    public bool MemoryOptimizationEnabled {
        get { return (FindSetting<int>("MemoryOptimizationEnabled") != 0); }
    }

    // Setting: Time of day the reclaiming will occur
    [PolicySettingAttribute(Path="XenApp", Default=180, Phase = Phase.FirstRefresh, Value="MemoryOptimizationTimeOfDay")]
    public int MemoryOptimizationTimeOfDay {
        get { return FindSetting<int>("MemoryOptimizationTimeOfDay"); }
    }

    // Setting: Limit process memory use (days)
    [PolicySettingAttribute(Path="XenApp", Default=OptimizationIntervalTypes.Daily, Phase = Phase.FirstRefresh, Value="MemoryOptimizationIntervalType")]
    public OptimizationIntervalTypes MemoryOptimizationIntervalType {
        get { return FindSetting<OptimizationIntervalTypes>("MemoryOptimizationIntervalType"); }
    }

    // Setting: Reclaim memory on select days
    [PolicySettingAttribute(Path="XenApp", Default=DayOfTheWeek.Sunday, Phase = Phase.FirstRefresh, Value="MemoryOptimizationIntervalType_DayOfWeek")]
    public DayOfTheWeek MemoryOptimizationIntervalType_DayOfWeek {
        // Holds one DayOfTheWeek value, so this setting selects a single day.
        get { return FindSetting<DayOfTheWeek>("MemoryOptimizationIntervalType_DayOfWeek"); }
    }

    // Setting: Reclaim on day
    [PolicySettingAttribute(Path="XenApp", Default=1, Phase = Phase.FirstRefresh, Value="MemoryOptimizationIntervalType_DayOfMonth")]
    public int MemoryOptimizationIntervalType_DayOfMonth {
        get { return FindSetting<int>("MemoryOptimizationIntervalType_DayOfMonth"); }
    }
    // Setting: DNS address resolution in Citrix Xml Service Responses
    [PolicySettingAttribute(Path="IMA\\\\Citrix Xml Service", Default=false, Phase = Phase.FirstRefresh, Value="DnsAddressResolutionMode")]
    public bool DnsAddressResolutionMode {
        get { return (FindSetting<int>("DnsAddressResolutionMode") != 0); }
    }

    // Setting: Users authorized for offline application access
    [PolicySettingAttribute(Path="IMA\\\\Application Streaming", Default=new String[] {
            ""}, Phase = Phase.FirstRefresh, Value="OfflineUsers")]
    public System.Collections.Generic.IEnumerable<String> OfflineUsers {
        // Like the memory exclusion list, the default contains one empty string rather than no
        // users.
        get { return FindSetting<System.Collections.Generic.IEnumerable<String>>("OfflineUsers"); }
    }

    // Setting: Offline License Period for Local Apps
    [PolicySettingAttribute(Path="IMA\\\\Application Streaming", Default=21, Phase = Phase.FirstRefresh, Value="RadeOfflineLicPeriod")]
    public int RadeOfflineLicPeriod {
        get { return FindSetting<int>("RadeOfflineLicPeriod"); }
    }

    // Setting: Trust Streaming Client requests for Session Pre-Launch and Session Linger
    [PolicySettingAttribute(Path="IMA", Default=false, Phase = Phase.FirstRefresh, Value="TrustRadeClientEnabled")]
    public bool TrustRadeClientEnabled {
        get { return (FindSetting<int>("TrustRadeClientEnabled") != 0); }
    }
    // Setting: Log application streaming events
    [PolicySettingAttribute(Path="IMA\\\\Application Streaming", Default=false, Phase = Phase.FirstRefresh, Value="LogRadeAppEventsEnabled")]
    public bool LogRadeAppEventsEnabled {
        get { return (FindSetting<int>("LogRadeAppEventsEnabled") != 0); }
    }

    // Setting: Custom message text as user-readable summary
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Messages", Default=false, Phase = Phase.FirstRefresh, Value="RebootCustomMessageActive")]
    public bool RebootCustomMessageActive {
        get { return (FindSetting<int>("RebootCustomMessageActive") != 0); }
    }

    // Setting: Message text
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Messages", Default="", Phase = Phase.FirstRefresh, Value="RebootCustomMessageText")]
    public string RebootCustomMessageText {
        // Defaults to an empty string, not null, when no policy value is set.
        get { return FindSetting<string>("RebootCustomMessageText"); }
    }

    // Setting: Start the pre-reboot logon disable period
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Disable Logons", Default=RebootDisableLogonStart.Disable60MinutesBeforeReboot, Phase = Phase.FirstRefresh, Value="RebootDisableLogonMinutes")]
    public RebootDisableLogonStart RebootDisableLogonMinutes {
        // The value is the minute count itself, so the default Disable60MinutesBeforeReboot reads
        // as 60.
        get { return FindSetting<RebootDisableLogonStart>("RebootDisableLogonMinutes"); }
    }

    // Setting: Pre-reboot user-warning message
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Messages", Default=false, Phase = Phase.FirstRefresh, Value="RebootWarningMessageActive")]
    public bool RebootWarningMessageActive {
        get { return (FindSetting<int>("RebootWarningMessageActive") != 0); }
    }

    // Setting: Start pre-reboot user-warning message
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Messages", Default=RebootWarningStart.Start60MinutesBeforeReboot, Phase = Phase.FirstRefresh, Value="RebootWarnStartEnumeration")]
    public RebootWarningStart RebootWarnStartEnumeration {
        // The default reads back as 4, an index into RebootWarningStart, not a minute count.
        get { return FindSetting<RebootWarningStart>("RebootWarnStartEnumeration"); }
    }

    // Setting: User-warning messages interval
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Messages", Default=RebootWarningInterval.Every15Minutes, Phase = Phase.FirstRefresh, Value="RebootWarnIntervalEnumeration")]
    public RebootWarningInterval RebootWarnIntervalEnumeration {
        // The default Every15Minutes is also stored as 4, so 4 means different spans in this
        // setting and in RebootWarnStartEnumeration.
        get { return FindSetting<RebootWarningInterval>("RebootWarnIntervalEnumeration"); }
    }

    // Setting: Schedule restarts
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Schedule", Default=7, Phase = Phase.FirstRefresh, Value="RestartSchedule_Frequency")]
    public int RestartSchedule_Frequency {
        get { return FindSetting<int>("RestartSchedule_Frequency"); }
    }

    // Setting: Start date
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Schedule", Default=0, Phase = Phase.FirstRefresh, Value="RestartSchedule_Date")]
    public int RestartScheduleStartDate {
        get { return FindSetting<int>("RestartScheduleStartDate"); }
    }

    // Setting: Restart schedule
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Schedule", Default=0, Phase = Phase.FirstRefresh, Value="RestartSchedule_Minutes")]
    public int RestartSchedule_Minutes {
        get { return FindSetting<int>("RestartSchedule_Minutes"); }
    }

    // Setting: Restart schedule randomization interval
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Schedule", Default=0, Phase = Phase.FirstRefresh, Value="RestartSchedule_RandomizationInterval")]
    public int RestartSchedule_RandomizationInterval {
        get { return FindSetting<int>("RestartSchedule_RandomizationInterval"); }
    }

    // Setting: Use a server restart schedule
    [PolicySettingAttribute(Path="IMA\\\\Restart Options\\\\Schedule", Default=false, Phase = Phase.FirstRefresh, Value="RestartScheduleEnabled")]
    public bool RestartScheduleEnabled {
        get { return (FindSetting<int>("RestartScheduleEnabled") != 0); }
    }

    // Setting: License Server Port Number
    [PolicySettingAttribute(Path="IMA\\\\Licensing", Default=27000, Phase = Phase.FirstRefresh, Value="LicenseServerPortNumber")]
    public int LicenseServerPortNumber {
        get { return FindSetting<int>("LicenseServerPortNumber"); }
    }

    // Setting: License Server Name
    [PolicySettingAttribute(Path="IMA\\\\Licensing", Default="", Phase = Phase.FirstRefresh, Value="LicenseServerHostName")]
    public string LicenseServerHostName {
        get { return FindSetting<string>("LicenseServerHostName"); }
    }

    // Setting: Include all in All Users folder
    [PolicySettingAttribute(Path="IMA\\\\Publish Application Icons", Default=true, Phase = Phase.FirstRefresh, Value="FullIconCaching")]
    public bool FullIconCaching {
        get { return (FindSetting<int>("FullIconCaching") != 0); }
    }

    // Setting: Citrix Product Edition
    [PolicySettingAttribute(Path="IMA\\\\Server Edition", Default=EnumProductFeature.Platinum, Phase = Phase.FirstRefresh, Value="ProductFeature")]
    public EnumProductFeature ProductFeature {
        // With no policy value this reads as Platinum, which is 0.
        get { return FindSetting<EnumProductFeature>("ProductFeature"); }
    }

    // Setting: Citrix Product Model
    [PolicySettingAttribute(Path="IMA\\\\Server Model", Default=EnumProductModel.XenApp_CCU, Phase = Phase.FirstRefresh, Value="ProductModel")]
    public EnumProductModel ProductModel {
        get { return FindSetting<EnumProductModel>("ProductModel"); }
    }

    // Setting: Load Evaluator Name
    [PolicySettingAttribute(Path="IMA", Default="", Phase = Phase.FirstRefresh, Value="LoadEvaluator")]
    public string LoadEvaluator {
        get { return FindSetting<string>("LoadEvaluator"); }
    }

    // Setting: Initial Zone
    [PolicySettingAttribute(Path="IMA", Default="Default Zone", Phase = Phase.FirstRefresh, Value="InitialZone")]
    public string InitialZone {
        get { return FindSetting<string>("InitialZone"); }
    }

    // Setting: Initial Database Name
    [PolicySettingAttribute(Path="IMA\\\\Database Settings", Default="", Phase = Phase.FirstRefresh, Value="InitialDatabaseName")]
    public string InitialDatabaseName {
        get { return FindSetting<string>("InitialDatabaseName"); }
    }

    // Setting: Initial Database Server Name
    [PolicySettingAttribute(Path="IMA\\\\Database Settings", Default="", Phase = Phase.FirstRefresh, Value="InitialDatabaseServerName")]
    public string InitialDatabaseServerName {
        get { return FindSetting<string>("InitialDatabaseServerName"); }
    }

    // Setting: Initial Failover Partner
    [PolicySettingAttribute(Path="IMA\\\\Database Settings", Default="", Phase = Phase.FirstRefresh, Value="InitialFailoverPartner")]
    public string InitialFailoverPartner {
        get { return FindSetting<string>("InitialFailoverPartner"); }
    }
    // Setting: Session Importance
    [PolicySettingAttribute(Path="SessionImportance", Default=SessionPriorities.Normal, Phase = Phase.Whitegum, Value="SessionImportance")]
    public SessionPriorities SessionImportance {
        // The only setting here whose attribute uses Phase.Whitegum instead of Phase.FirstRefresh,
        // and its path has no IMA prefix.
        get { return FindSetting<SessionPriorities>("SessionImportance"); }
    }

    // Setting: Citrix Xml Service port number
    [PolicySettingAttribute(Path="IMA\\\\XML Service", Default=0, Phase = Phase.FirstRefresh, Value="XMLServicePort")]
    public int XMLServicePort {
        // The default is 0; this getter returns the stored int as is, without checking the range.
        get { return FindSetting<int>("XMLServicePort"); }
    }

    // Setting: Trust XML requests
    [PolicySettingAttribute(Path="IMA\\\\XML Service", Default=false, Phase = Phase.FirstRefresh, Value="TrustXMLRequests")]
    public bool TrustXMLRequests {
        get { return (FindSetting<int>("TrustXMLRequests") != 0); }
    }
}
}
