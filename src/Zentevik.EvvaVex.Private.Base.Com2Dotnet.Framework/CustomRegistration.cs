using System;
using Microsoft.Win32;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    /// <summary>
    /// This class has the methods to add or remove self registration entries for COM servers.
    /// </summary>
    public sealed class CustomRegistration
    {
        /// <summary>
        /// Instances are never created; registration goes only through the static
        /// ComRegisterFunction.
        /// </summary>
        private CustomRegistration()
        {
        }

        /// <summary>
        /// Adds or removes the AppID registry entries of a class, so that it is hosted in a surrogate process.
        /// </summary>
        public static void ComRegisterFunction( bool register, string clsidString, string appidString, string appidDesc )
     {
         // Any failure is logged as a warning and swallowed, including a missing AppID or CLSID
         // root key. The caller cannot tell that registration or unregistration failed.
         try
         {
        RegistryKey rkeyClsid = Registry.ClassesRoot;
        RegistryKey rkeyAppId = rkeyClsid.OpenSubKey( "AppID", true );
        rkeyClsid = rkeyClsid.OpenSubKey( "CLSID", true );
        if( register )
        {
         RegistryKey clsidKey = rkeyClsid.CreateSubKey( clsidString );
         clsidKey.SetValue( "AppID", appidString );
         RegistryKey appIdKey = rkeyAppId.CreateSubKey( appidString );
         appIdKey.SetValue( "", appidDesc );
         // DllSurrogate under the AppID has COM host the class in a surrogate process. RunAs
         // Interactive User runs that process under the logged-on user's account.
         appIdKey.SetValue( "DllSurrogate", "\0" );
         appIdKey.SetValue( "AppID", appidString );
         appIdKey.SetValue( "RunAs", "Interactive User" );
         appIdKey.Close();
         clsidKey.Close();
        }
        else
        {
            // delete the appid
         rkeyAppId.DeleteSubKey( appidString, false );
         // delete the appid value under the corressponding clsid
         RegistryKey clsidKey = rkeyClsid.OpenSubKey( clsidString, true );
         // Removing entries that are already absent is not an error. Both deletes pass false, and
         // a missing CLSID key is skipped.
         if( clsidKey != null )
         {
             clsidKey.DeleteValue( "AppID", false );
             clsidKey.Close();
         }
        }
        rkeyClsid.Close();
        rkeyAppId.Close();
        }
     catch( Exception exception )
     {
         Log.LogWarning( LogEvent.COMCUSTOMREGISTRATION , "Failed to either register/unregister the key",exception);
     }
        }
    }
}
