namespace Syrarel.SyncClient.Common.ErrorService
{
    using System.CodeDom.Compiler;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void SubmitLogFileCompletedEventHandler(object sender, SubmitLogFileCompletedEventArgs e);
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void SubmitExceptionCompletedEventHandler(object sender, SubmitExceptionCompletedEventArgs e);
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void SubmitExceptionWithAttachmentCompletedEventHandler(object sender, SubmitExceptionWithAttachmentCompletedEventArgs e);
}
