// Stand-in for VMware's vSphere Web Services SDK client library (namespace VMWare.VimService), which no
// package registry serves. Written from the sensor's calls alone: a document/literal SOAP client for the
// namespace urn:vim25 with only the calls, data types and fields that the sensor uses.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace VMWare.VimService
{
    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);

    /// <summary>
    /// Empty in this stub, unlike the library's LoginCompletedEventArgs, which carries the login's
    /// UserSession as Result.
    /// </summary>
    public class LoginCompletedEventArgs : EventArgs
    {
    }

    [WebServiceBinding(Name = "VimBinding", Namespace = "urn:vim25")]
    [XmlInclude(typeof(TraversalSpec))]
    [XmlInclude(typeof(PerfEntityMetric))]
    [XmlInclude(typeof(PerfMetricIntSeries))]
    [XmlInclude(typeof(PerfCounterInfo[]))]
    [XmlInclude(typeof(VirtualMachineSummary))]
    [XmlInclude(typeof(HostListSummary))]
    [XmlInclude(typeof(VirtualMachinePowerState))]
    [XmlInclude(typeof(HostSystemPowerState))]
    public class VimService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Never raised here, because the stub has no asynchronous Login; the library's VimService
        /// offers one, and it raises this event.
        /// </summary>
        public event LoginCompletedEventHandler LoginCompleted;

        [SoapDocumentMethod("urn:vim25/5.0", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25")]
        [return: XmlElement("returnval")]
        public ServiceContent RetrieveServiceContent(ManagedObjectReference _this)
        {
            return (ServiceContent)Invoke("RetrieveServiceContent", new object[] { _this })[0];
        }

        [SoapDocumentMethod("urn:vim25/5.0", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25")]
        [return: XmlElement("returnval")]
        public UserSession Login(ManagedObjectReference _this, string userName, string password, string locale)
        {
            return (UserSession)Invoke("Login", new object[] { _this, userName, password, locale })[0];
        }

        [SoapDocumentMethod("urn:vim25/5.0", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25")]
        public void Logout(ManagedObjectReference _this)
        {
            Invoke("Logout", new object[] { _this });
        }

        [SoapDocumentMethod("urn:vim25/5.0", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25")]
        [return: XmlElement("returnval")]
        public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, [XmlElement("specSet")] PropertyFilterSpec[] specSet)
        {
            return (ObjectContent[])Invoke("RetrieveProperties", new object[] { _this, specSet })[0];
        }

        [SoapDocumentMethod("urn:vim25/5.0", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25")]
        [return: XmlElement("returnval")]
        public DateTime CurrentTime(ManagedObjectReference _this)
        {
            return (DateTime)Invoke("CurrentTime", new object[] { _this })[0];
        }

        [SoapDocumentMethod("urn:vim25/5.0", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25")]
        [return: XmlElement("returnval")]
        public PerfMetricId[] QueryAvailablePerfMetric(ManagedObjectReference _this, ManagedObjectReference entity, DateTime beginTime, [XmlIgnore] bool beginTimeSpecified, DateTime endTime, [XmlIgnore] bool endTimeSpecified, int intervalId, [XmlIgnore] bool intervalIdSpecified)
        {
            return (PerfMetricId[])Invoke("QueryAvailablePerfMetric", new object[] { _this, entity, beginTime, beginTimeSpecified, endTime, endTimeSpecified, intervalId, intervalIdSpecified })[0];
        }

        [SoapDocumentMethod("urn:vim25/5.0", RequestNamespace = "urn:vim25", ResponseNamespace = "urn:vim25")]
        [return: XmlElement("returnval")]
        public PerfEntityMetricBase[] QueryPerf(ManagedObjectReference _this, [XmlElement("querySpec")] PerfQuerySpec[] querySpec)
        {
            return (PerfEntityMetricBase[])Invoke("QueryPerf", new object[] { _this, querySpec })[0];
        }
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ManagedObjectReference
    {
        [XmlAttribute]
        public string type;
        [XmlText]
        public string Value;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ServiceContent
    {
        public ManagedObjectReference rootFolder;
        public ManagedObjectReference propertyCollector;
        public AboutInfo about;
        public ManagedObjectReference sessionManager;
        public ManagedObjectReference perfManager;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class AboutInfo
    {
        public string name;
    }

    /// <summary>
    /// No fields in this stub, whereas the library's UserSession has the session's key, userName,
    /// fullName, loginTime and more. The XmlSerializer skips unknown elements, so a Login reply's
    /// contents are dropped here.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public class UserSession
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PropertySpec
    {
        public string type;
        public bool all;
        [XmlElement]
        public string[] pathSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ObjectSpec
    {
        public ManagedObjectReference obj;
        public bool skip;
        [XmlElement]
        public SelectionSpec[] selectSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PropertyFilterSpec
    {
        [XmlElement]
        public PropertySpec[] propSet;
        [XmlElement]
        public ObjectSpec[] objectSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class SelectionSpec
    {
        public string name;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class TraversalSpec : SelectionSpec
    {
        public string type;
        public string path;
        public bool skip;
        [XmlIgnore]
        public bool skipSpecified;
        [XmlElement]
        public SelectionSpec[] selectSet;
    }

    /// <summary>
    /// No missingSet here, unlike the library's ObjectContent, so properties the server could not
    /// read are not reported.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public class ObjectContent
    {
        public ManagedObjectReference obj;
        [XmlElement]
        public DynamicProperty[] propSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class DynamicProperty
    {
        public string name;
        public object val;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PerfCounterInfo
    {
        public int key;
        public ElementDescription nameInfo;
        public ElementDescription groupInfo;
        public ElementDescription unitInfo;
        public PerfSummaryType rollupType;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class ElementDescription
    {
        public string key;
    }

    [XmlType(Namespace = "urn:vim25")]
    public enum PerfSummaryType
    {
        average,
        maximum,
        minimum,
        latest,
        summation,
        none,
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PerfMetricId
    {
        public int counterId;
        public string instance;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PerfQuerySpec
    {
        public ManagedObjectReference entity;
        public int maxSample;
        [XmlIgnore]
        public bool maxSampleSpecified;
        [XmlElement]
        public PerfMetricId[] metricId;
        public int intervalId;
        [XmlIgnore]
        public bool intervalIdSpecified;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PerfEntityMetricBase
    {
        public ManagedObjectReference entity;
    }

    /// <summary>
    /// No sampleInfo here, unlike the library's PerfEntityMetric, so the server's sample timestamps
    /// and intervals are dropped on deserialization.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public class PerfEntityMetric : PerfEntityMetricBase
    {
        [XmlElement]
        public PerfMetricSeries[] value;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PerfMetricSeries
    {
        public PerfMetricId id;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class PerfMetricIntSeries : PerfMetricSeries
    {
        [XmlElement]
        public long[] value;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class VirtualMachineSummary
    {
        public VirtualMachineRuntimeInfo runtime;
        public VirtualMachineConfigSummary config;
        public VirtualMachineQuickStats quickStats;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class VirtualMachineRuntimeInfo
    {
        public ManagedObjectReference host;
        public VirtualMachinePowerState powerState;
        public int maxCpuUsage;
    }

    [XmlType(Namespace = "urn:vim25")]
    public enum VirtualMachinePowerState
    {
        poweredOff,
        poweredOn,
        suspended,
    }

    [XmlType(Namespace = "urn:vim25")]
    public enum HostSystemPowerState
    {
        poweredOn,
        poweredOff,
        standBy,
        unknown,
    }

    [XmlType(Namespace = "urn:vim25")]
    public class VirtualMachineConfigSummary
    {
        public int numCpu;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class VirtualMachineQuickStats
    {
        public int overallCpuUsage;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class HostListSummary
    {
        public HostHardwareSummary hardware;
        public HostListSummaryQuickStats quickStats;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class HostHardwareSummary
    {
        public int cpuMhz;
        public short numCpuCores;
    }

    [XmlType(Namespace = "urn:vim25")]
    public class HostListSummaryQuickStats
    {
        public int overallCpuUsage;
    }
}
