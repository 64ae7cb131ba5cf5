namespace Syrarel.SyncClient.Common.AuthenticationService {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="AuthenticationService_v1_0Soap", Namespace="http://www.syrarel.com/")]
    public partial class AuthenticationService_v1_0 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private AuthenticationHeader authenticationHeaderValueField;
        
        private System.Threading.SendOrPostCallback IsAuthenticatedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetChallengeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetChallengeEnhancedOperationCompleted;
        
        private System.Threading.SendOrPostCallback AuthenticateOperationCompleted;
        
        private System.Threading.SendOrPostCallback AuthenticateEnhancedOperationCompleted;
        
        public AuthenticationHeader AuthenticationHeaderValue {
            get {
                return this.authenticationHeaderValueField;
            }
            set {
                this.authenticationHeaderValueField = value;
            }
        }
        
        /// <remarks/>
        public event IsAuthenticatedCompletedEventHandler IsAuthenticatedCompleted;
        
        /// <remarks/>
        public event GetChallengeCompletedEventHandler GetChallengeCompleted;
        
        /// <remarks/>
        public event GetChallengeEnhancedCompletedEventHandler GetChallengeEnhancedCompleted;
        
        /// <remarks/>
        public event AuthenticateCompletedEventHandler AuthenticateCompleted;
        
        /// <remarks/>
        public event AuthenticateEnhancedCompletedEventHandler AuthenticateEnhancedCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/IsAuthenticated", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsAuthenticated(bool renewToken) {
            object[] results = this.Invoke("IsAuthenticated", new object[] {
                        renewToken});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void IsAuthenticatedAsync(bool renewToken) {
            this.IsAuthenticatedAsync(renewToken, null);
        }
        
        /// <remarks/>
        public void IsAuthenticatedAsync(bool renewToken, object userState) {
            if ((this.IsAuthenticatedOperationCompleted == null)) {
                this.IsAuthenticatedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnIsAuthenticatedOperationCompleted);
            }
            this.InvokeAsync("IsAuthenticated", new object[] {
                        renewToken}, this.IsAuthenticatedOperationCompleted, userState);
        }
        
        private void OnIsAuthenticatedOperationCompleted(object arg) {
            if ((this.IsAuthenticatedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.IsAuthenticatedCompleted(this, new IsAuthenticatedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/GetChallenge", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetChallenge(string username, string clientToken) {
            object[] results = this.Invoke("GetChallenge", new object[] {
                        username,
                        clientToken});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetChallengeAsync(string username, string clientToken) {
            this.GetChallengeAsync(username, clientToken, null);
        }
        
        /// <remarks/>
        public void GetChallengeAsync(string username, string clientToken, object userState) {
            if ((this.GetChallengeOperationCompleted == null)) {
                this.GetChallengeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetChallengeOperationCompleted);
            }
            this.InvokeAsync("GetChallenge", new object[] {
                        username,
                        clientToken}, this.GetChallengeOperationCompleted, userState);
        }
        
        private void OnGetChallengeOperationCompleted(object arg) {
            if ((this.GetChallengeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetChallengeCompleted(this, new GetChallengeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/GetChallengeEnhanced", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ChallengeResponse GetChallengeEnhanced(string username, string clientToken) {
            object[] results = this.Invoke("GetChallengeEnhanced", new object[] {
                        username,
                        clientToken});
            return ((ChallengeResponse)(results[0]));
        }
        
        /// <remarks/>
        public void GetChallengeEnhancedAsync(string username, string clientToken) {
            this.GetChallengeEnhancedAsync(username, clientToken, null);
        }
        
        /// <remarks/>
        public void GetChallengeEnhancedAsync(string username, string clientToken, object userState) {
            if ((this.GetChallengeEnhancedOperationCompleted == null)) {
                this.GetChallengeEnhancedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetChallengeEnhancedOperationCompleted);
            }
            this.InvokeAsync("GetChallengeEnhanced", new object[] {
                        username,
                        clientToken}, this.GetChallengeEnhancedOperationCompleted, userState);
        }
        
        private void OnGetChallengeEnhancedOperationCompleted(object arg) {
            if ((this.GetChallengeEnhancedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetChallengeEnhancedCompleted(this, new GetChallengeEnhancedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/Authenticate", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool Authenticate(string clientId, string digest) {
            object[] results = this.Invoke("Authenticate", new object[] {
                        clientId,
                        digest});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void AuthenticateAsync(string clientId, string digest) {
            this.AuthenticateAsync(clientId, digest, null);
        }
        
        /// <remarks/>
        public void AuthenticateAsync(string clientId, string digest, object userState) {
            if ((this.AuthenticateOperationCompleted == null)) {
                this.AuthenticateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthenticateOperationCompleted);
            }
            this.InvokeAsync("Authenticate", new object[] {
                        clientId,
                        digest}, this.AuthenticateOperationCompleted, userState);
        }
        
        private void OnAuthenticateOperationCompleted(object arg) {
            if ((this.AuthenticateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AuthenticateCompleted(this, new AuthenticateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.syrarel.com/AuthenticateEnhanced", RequestNamespace="http://www.syrarel.com/", ResponseNamespace="http://www.syrarel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AuthenticateResponse AuthenticateEnhanced(string clientId, string digest) {
            object[] results = this.Invoke("AuthenticateEnhanced", new object[] {
                        clientId,
                        digest});
            return ((AuthenticateResponse)(results[0]));
        }
        
        /// <remarks/>
        public void AuthenticateEnhancedAsync(string clientId, string digest) {
            this.AuthenticateEnhancedAsync(clientId, digest, null);
        }
        
        /// <remarks/>
        public void AuthenticateEnhancedAsync(string clientId, string digest, object userState) {
            if ((this.AuthenticateEnhancedOperationCompleted == null)) {
                this.AuthenticateEnhancedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthenticateEnhancedOperationCompleted);
            }
            this.InvokeAsync("AuthenticateEnhanced", new object[] {
                        clientId,
                        digest}, this.AuthenticateEnhancedOperationCompleted, userState);
        }
        
        private void OnAuthenticateEnhancedOperationCompleted(object arg) {
            if ((this.AuthenticateEnhancedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AuthenticateEnhancedCompleted(this, new AuthenticateEnhancedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    public partial class ChallengeResponse {
        
        private string challengeField;
        
        private ChallengeResponseStatus statusField;
        
        /// <remarks/>
        public string Challenge {
            get {
                return this.challengeField;
            }
            set {
                this.challengeField = value;
            }
        }
        
        /// <remarks/>
        public ChallengeResponseStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    public partial class AuthenticateResponse {
        
        private AuthenticateResponseStatus statusField;
        
        /// <remarks/>
        public AuthenticateResponseStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class IsAuthenticatedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal IsAuthenticatedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
    public partial class GetChallengeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetChallengeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetChallengeEnhancedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetChallengeEnhancedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ChallengeResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ChallengeResponse)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AuthenticateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal AuthenticateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
    public partial class AuthenticateEnhancedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal AuthenticateEnhancedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AuthenticateResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AuthenticateResponse)(this.results[0]));
            }
        }
    }
}
