/*
 * Marker attribute with no members, allowed once per assembly.
 */
using System;

namespace Syrarel.SyncClient.Common
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class SyrarelSyncClientPlugin : Attribute
    {
    }
}
