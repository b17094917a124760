/*
 * Empty class with no members, state or behaviour.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Data.Common;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace AP_Tool.ObjectModels
{
    public class L5XExport
    {
        
    }
}
