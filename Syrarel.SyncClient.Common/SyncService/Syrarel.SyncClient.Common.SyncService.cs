namespace Syrarel.SyncClient.Common.SyncService
{
    using System;
    using System.CodeDom.Compiler;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    public enum PlayLogAction {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Play,
        
        /// <remarks/>
        Stop,
        
        /// <remarks/>
        Pause,
        
        /// <remarks/>
        Rewind,
        
        /// <remarks/>
        Forward,
        
        /// <remarks/>
        Jump,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    public enum ContentType {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Mixed,
        
        /// <remarks/>
        Ad,
        
        /// <remarks/>
        Intro,
        
        /// <remarks/>
        Content,
        
        /// <remarks/>
        Transition,
        
        /// <remarks/>
        Credits,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.syrarel.com/")]
    [FlagsAttribute()]
    public enum ExplicitFlags {
        
        /// <remarks/>
        None = 1,
        
        /// <remarks/>
        Explicit = 2,
        
        /// <remarks/>
        Language = 4,
        
        /// <remarks/>
        Sex = 8,
        
        /// <remarks/>
        Drugs = 16,
        
        /// <remarks/>
        Violence = 32,
        
        /// <remarks/>
        Racism = 64,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void ValidateLoginCompletedEventHandler(object sender, ValidateLoginCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void SyncByEMailCompletedEventHandler(object sender, SyncByEMailCompletedEventArgs e);
}
