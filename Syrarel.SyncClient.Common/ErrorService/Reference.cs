namespace Syrarel.SyncClient.Common.ErrorService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ErrorService_v1_0Soap", Namespace="http://www.syrarel.com/")]
    public partial class ErrorService_v1_0 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SubmitLogFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback SubmitExceptionOperationCompleted;
        
        private System.Threading.SendOrPostCallback SubmitExceptionWithAttachmentOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public ErrorService_v1_0() {
            this.Url = global::Syrarel.SyncClient.Common.Properties.Settings.Default.Syrarel_SyncClient_Common_ErrorService_ErrorService_v1_0;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event SubmitLogFileCompletedEventHandler SubmitLogFileCompleted;
        
        /// <remarks/>
        public event SubmitExceptionCompletedEventHandler SubmitExceptionCompleted;
        
        /// <remarks/>
        public event SubmitExceptionWithAttachmentCompletedEventHandler SubmitExceptionWithAttachmentCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/SubmitLogFile", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SubmitLogFile(string userName, string fileName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] gzipCompressedData, string version, bool isAutomatic) {
            object[] results = this.Invoke("SubmitLogFile", new object[] {
                        userName,
                        fileName,
                        gzipCompressedData,
                        version,
                        isAutomatic});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void SubmitLogFileAsync(string userName, string fileName, byte[] gzipCompressedData, string version, bool isAutomatic) {
            this.SubmitLogFileAsync(userName, fileName, gzipCompressedData, version, isAutomatic, null);
        }
        
        /// <remarks/>
        public void SubmitLogFileAsync(string userName, string fileName, byte[] gzipCompressedData, string version, bool isAutomatic, object userState) {
            if ((this.SubmitLogFileOperationCompleted == null)) {
                this.SubmitLogFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitLogFileOperationCompleted);
            }
            this.InvokeAsync("SubmitLogFile", new object[] {
                        userName,
                        fileName,
                        gzipCompressedData,
                        version,
                        isAutomatic}, this.SubmitLogFileOperationCompleted, userState);
        }
        
        private void OnSubmitLogFileOperationCompleted(object arg) {
            if ((this.SubmitLogFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitLogFileCompleted(this, new SubmitLogFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/SubmitException", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SubmitException(string userName, string fileName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] exception, string version) {
            object[] results = this.Invoke("SubmitException", new object[] {
                        userName,
                        fileName,
                        exception,
                        version});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void SubmitExceptionAsync(string userName, string fileName, byte[] exception, string version) {
            this.SubmitExceptionAsync(userName, fileName, exception, version, null);
        }
        
        /// <remarks/>
        public void SubmitExceptionAsync(string userName, string fileName, byte[] exception, string version, object userState) {
            if ((this.SubmitExceptionOperationCompleted == null)) {
                this.SubmitExceptionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitExceptionOperationCompleted);
            }
            this.InvokeAsync("SubmitException", new object[] {
                        userName,
                        fileName,
                        exception,
                        version}, this.SubmitExceptionOperationCompleted, userState);
        }
        
        private void OnSubmitExceptionOperationCompleted(object arg) {
            if ((this.SubmitExceptionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitExceptionCompleted(this, new SubmitExceptionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/SubmitExceptionWithAttachment", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SubmitExceptionWithAttachment(string username, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] exceptionData, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] attachmentData, string version) {
            object[] results = this.Invoke("SubmitExceptionWithAttachment", new object[] {
                        username,
                        exceptionData,
                        attachmentData,
                        version});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void SubmitExceptionWithAttachmentAsync(string username, byte[] exceptionData, byte[] attachmentData, string version) {
            this.SubmitExceptionWithAttachmentAsync(username, exceptionData, attachmentData, version, null);
        }
        
        /// <remarks/>
        public void SubmitExceptionWithAttachmentAsync(string username, byte[] exceptionData, byte[] attachmentData, string version, object userState) {
            if ((this.SubmitExceptionWithAttachmentOperationCompleted == null)) {
                this.SubmitExceptionWithAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitExceptionWithAttachmentOperationCompleted);
            }
            this.InvokeAsync("SubmitExceptionWithAttachment", new object[] {
                        username,
                        exceptionData,
                        attachmentData,
                        version}, this.SubmitExceptionWithAttachmentOperationCompleted, userState);
        }
        
        private void OnSubmitExceptionWithAttachmentOperationCompleted(object arg) {
            if ((this.SubmitExceptionWithAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitExceptionWithAttachmentCompleted(this, new SubmitExceptionWithAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SubmitLogFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SubmitLogFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SubmitExceptionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SubmitExceptionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SubmitExceptionWithAttachmentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SubmitExceptionWithAttachmentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
}
