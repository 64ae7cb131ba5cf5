namespace Syrarel.SyncClient.Common.AuthenticationService
{
    using System;
    using System.CodeDom.Compiler;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    public enum AuthenticateResponseStatus {
        
        /// <remarks/>
        Unspecified,
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        InvalidParameter,
        
        /// <remarks/>
        InvalidPassword,
        
        /// <remarks/>
        ServerError,
        
        /// <remarks/>
        NetworkError,
        
        /// <remarks/>
        AuthenticationError,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    public enum ChallengeResponseStatus {
        
        /// <remarks/>
        Undefined,
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        InvalidUser,
        
        /// <remarks/>
        ServerError,
        
        /// <remarks/>
        NetworkError,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void IsAuthenticatedCompletedEventHandler(object sender, IsAuthenticatedCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetChallengeCompletedEventHandler(object sender, GetChallengeCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetChallengeEnhancedCompletedEventHandler(object sender, GetChallengeEnhancedCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void AuthenticateEnhancedCompletedEventHandler(object sender, AuthenticateEnhancedCompletedEventArgs e);
}
