namespace Syrarel.SyncClient.Common.SyncService {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="AuthenticatedSyncService_v1_0Soap", Namespace="http://www.syrarel.com/")]
    public partial class AuthenticatedSyncService_v1_0 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private AuthenticationHeader authenticationHeaderValueField;
        
        private System.Threading.SendOrPostCallback SyncByEMailOperationCompleted;
        
        public AuthenticationHeader AuthenticationHeaderValue {
            get {
                return this.authenticationHeaderValueField;
            }
            set {
                this.authenticationHeaderValueField = value;
            }
        }
        
        /// <remarks/>
        public event SyncByEMailCompletedEventHandler SyncByEMailCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/SyncByEMail", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Playlist SyncByEMail(string username, Playlist experiencedPlaylist) {
            object[] results = this.Invoke("SyncByEMail", new object[] {
                        username,
                        experiencedPlaylist});
            return ((Playlist)(results[0]));
        }
        
        /// <remarks/>
        public void SyncByEMailAsync(string username, Playlist experiencedPlaylist) {
            this.SyncByEMailAsync(username, experiencedPlaylist, null);
        }
        
        /// <remarks/>
        public void SyncByEMailAsync(string username, Playlist experiencedPlaylist, object userState) {
            if ((this.SyncByEMailOperationCompleted == null)) {
                this.SyncByEMailOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSyncByEMailOperationCompleted);
            }
            this.InvokeAsync("SyncByEMail", new object[] {
                        username,
                        experiencedPlaylist}, this.SyncByEMailOperationCompleted, userState);
        }
        
        private void OnSyncByEMailOperationCompleted(object arg) {
            if ((this.SyncByEMailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SyncByEMailCompleted(this, new SyncByEMailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.syrarel.com/", IsNullable=false)]
    public partial class AuthenticationHeader : System.Web.Services.Protocols.SoapHeader {
        
        private string clientIdField;
        
        private string authenticationTokenField;
        
        /// <remarks/>
        public string ClientId {
            get {
                return this.clientIdField;
            }
            set {
                this.clientIdField = value;
            }
        }
        
        /// <remarks/>
        public string AuthenticationToken {
            get {
                return this.authenticationTokenField;
            }
            set {
                this.authenticationTokenField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    public partial class Playlist {
        
        private PlaylistFeed[] feedsField;
        
        private PlaylistItem[] itemsField;
        
        /// <remarks/>
        public PlaylistFeed[] Feeds {
            get {
                return this.feedsField;
            }
            set {
                this.feedsField = value;
            }
        }
        
        /// <remarks/>
        public PlaylistItem[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    public partial class PlaylistFeed {
        
        private System.Guid idField;
        
        private string titleField;
        
        private string imageUrlField;
        
        /// <remarks/>
        public System.Guid Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        public string ImageUrl {
            get {
                return this.imageUrlField;
            }
            set {
                this.imageUrlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    public partial class PlaylistItem {
        
        private System.Guid idField;
        
        private System.Guid feedItemIdField;
        
        private System.Guid feedIdField;
        
        private System.Guid subscriptionIdField;
        
        private string titleField;
        
        private string genreField;
        
        private string urlField;
        
        private string syrarelUrlField;
        
        private string extensionField;
        
        private bool userRemovedField;
        
        private int completePlayCountField;
        
        private int partialPlayCountField;
        
        private int resumeAtField;
        
        private int totalTimeField;
        
        /// <remarks/>
        public System.Guid Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public System.Guid FeedItemId {
            get {
                return this.feedItemIdField;
            }
            set {
                this.feedItemIdField = value;
            }
        }
        
        /// <remarks/>
        public System.Guid FeedId {
            get {
                return this.feedIdField;
            }
            set {
                this.feedIdField = value;
            }
        }
        
        /// <remarks/>
        public System.Guid SubscriptionId {
            get {
                return this.subscriptionIdField;
            }
            set {
                this.subscriptionIdField = value;
            }
        }
        
        /// <remarks/>
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        public string Genre {
            get {
                return this.genreField;
            }
            set {
                this.genreField = value;
            }
        }
        
        /// <remarks/>
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        /// <remarks/>
        public string SyrarelUrl {
            get {
                return this.syrarelUrlField;
            }
            set {
                this.syrarelUrlField = value;
            }
        }
        
        /// <remarks/>
        public string Extension {
            get {
                return this.extensionField;
            }
            set {
                this.extensionField = value;
            }
        }
        
        /// <remarks/>
        public bool UserRemoved {
            get {
                return this.userRemovedField;
            }
            set {
                this.userRemovedField = value;
            }
        }
        
        /// <remarks/>
        public int CompletePlayCount {
            get {
                return this.completePlayCountField;
            }
            set {
                this.completePlayCountField = value;
            }
        }
        
        /// <remarks/>
        public int PartialPlayCount {
            get {
                return this.partialPlayCountField;
            }
            set {
                this.partialPlayCountField = value;
            }
        }
        
        /// <remarks/>
        public int ResumeAt {
            get {
                return this.resumeAtField;
            }
            set {
                this.resumeAtField = value;
            }
        }
        
        /// <remarks/>
        public int TotalTime {
            get {
                return this.totalTimeField;
            }
            set {
                this.totalTimeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ValidateLoginCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ValidateLoginCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SyncByEMailCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SyncByEMailCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public Playlist Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Playlist)(this.results[0]));
            }
        }
    }
}
