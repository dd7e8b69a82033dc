using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Media;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.ServiceModel;
using Microsoft.Win32;
using mshtml;
using System.Management;

namespace GardeVik {
	[DataContractAttribute(Name = "SecurityCheck", Namespace = "http://schemas.datacontract.org/2004/07/GardeVik")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
	public class SecurityCheck : object, System.Runtime.Serialization.IExtensibleDataObject {
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

		private bool appDetectedField;

		private int appIDField;

		private string appInfoField;

		private string appNameField;

		private string backupDateField;

		private string backupValueField;

		private bool checkGetField;

		private string checkGetMsgField;

		private string checkGetResultField;

		private int checkGetStatusField;

		private int checkIDField;

		private string checkInfoField;

		private string checkNameField;

		private bool checkSetField;

		private string checkSetMsgField;

		private string checkSetResultField;

		private int checkSetStatusField;

		private string debugField;

		private int sERRORField;

		private int sFIXEDField;

		private int sINFOField;

		private int sNOTFIXEDField;

		private int sRESTOREDField;

		private int sWARNField;

		private bool updateManualField;

		public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
			get {
				return this.extensionDataField;
			}
			set {
				this.extensionDataField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool appDetected {
			get {
				return this.appDetectedField;
			}
			set {
				this.appDetectedField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int appID {
			get {
				return this.appIDField;
			}
			set {
				this.appIDField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string appInfo {
			get {
				return this.appInfoField;
			}
			set {
				this.appInfoField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string appName {
			get {
				return this.appNameField;
			}
			set {
				this.appNameField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string backupDate {
			get {
				return this.backupDateField;
			}
			set {
				this.backupDateField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string backupValue {
			get {
				return this.backupValueField;
			}
			set {
				this.backupValueField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool checkGet {
			get {
				return this.checkGetField;
			}
			set {
				this.checkGetField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string checkGetMsg {
			get {
				return this.checkGetMsgField;
			}
			set {
				this.checkGetMsgField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string checkGetResult {
			get {
				return this.checkGetResultField;
			}
			set {
				this.checkGetResultField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int checkGetStatus {
			get {
				return this.checkGetStatusField;
			}
			set {
				this.checkGetStatusField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int checkID {
			get {
				return this.checkIDField;
			}
			set {
				this.checkIDField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string checkInfo {
			get {
				return this.checkInfoField;
			}
			set {
				this.checkInfoField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string checkName {
			get {
				return this.checkNameField;
			}
			set {
				this.checkNameField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool checkSet {
			get {
				return this.checkSetField;
			}
			set {
				this.checkSetField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string checkSetMsg {
			get {
				return this.checkSetMsgField;
			}
			set {
				this.checkSetMsgField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string checkSetResult {
			get {
				return this.checkSetResultField;
			}
			set {
				this.checkSetResultField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int checkSetStatus {
			get {
				return this.checkSetStatusField;
			}
			set {
				this.checkSetStatusField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string debug {
			get {
				return this.debugField;
			}
			set {
				this.debugField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int sERROR {
			get {
				return this.sERRORField;
			}
			set {
				this.sERRORField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int sFIXED {
			get {
				return this.sFIXEDField;
			}
			set {
				this.sFIXEDField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int sINFO {
			get {
				return this.sINFOField;
			}
			set {
				this.sINFOField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int sNOTFIXED {
			get {
				return this.sNOTFIXEDField;
			}
			set {
				this.sNOTFIXEDField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int sRESTORED {
			get {
				return this.sRESTOREDField;
			}
			set {
				this.sRESTOREDField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int sWARN {
			get {
				return this.sWARNField;
			}
			set {
				this.sWARNField = value;
			}
		}
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool updateManual {
			get {
				return this.updateManualField;
			}
			set {
				this.updateManualField = value;
			}
		}
	}
}
