/*
 * Runtime permission helper, registered with DependencyService as IPermissions, that checks one
 * permission through Plugin.Permissions and prompts the user only when it isn't already granted.
 * The Lock flag, polled every second, queues callers so their prompts don't overlap. Location,
 * Phone, Contacts and Storage each have one branch that fills the matching field of
 * permissionsStatus. The other fields, or every field for any other permission, stay at their
 * defaults. On error the flag is cleared, the exception is logged and null is returned.
 */
using System;
using Xamarin.Forms;
using DriverNavigationApp;
using DriverNavigationApp.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using DriverNavigationApp.Models;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(driverNavigationApp.Android.Services.Permissions.Permissions))]

namespace driverNavigationApp.Android.Services.Permissions
{
    public class Permissions : IPermissions
    {
        /// <summary>
        /// This plain flag is shared by all calls on this instance, and every return path clears
        /// it.
        /// </summary>
        bool Lock = false;
        public Permissions()
        {
        }

        public async Task<permissionsStatus> GetPermissions(Plugin.Permissions.Abstractions.Permission permissionRequest)
        {
            try
            {
                // A second call that arrives while the first is showing a prompt waits here and
                // retries each second. It can therefore start up to a second after the first call
                // finishes.
                while (Lock)
                {
                    await Task.Delay(1000);
                }
                Lock = true;
                DependencyService.Get<IReadFiles>().addRecord("login.cs¦Enter Permission check");
                permissionsStatus myPermissions = new permissionsStatus();

                // permissionRequest is a single value, so at most one of the four branches below
                // runs.
                if (permissionRequest.Equals(Plugin.Permissions.Abstractions.Permission.Location))
                {
                    myPermissions.locationPerm = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);
                    if (myPermissions.locationPerm != PermissionStatus.Granted)
                    {
                        // The request returns a dictionary keyed by permission, and the entry for
                        // the requested permission replaces the checked status.
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Location });
                        myPermissions.locationPerm = results[Plugin.Permissions.Abstractions.Permission.Location];
                    }
                }

                if (permissionRequest.Equals(Plugin.Permissions.Abstractions.Permission.Phone))
                {
                    myPermissions.phonePerm = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Phone);
                    if (myPermissions.phonePerm != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Phone });
                        myPermissions.phonePerm = results[Plugin.Permissions.Abstractions.Permission.Phone];
                    }
                }

                if (permissionRequest.Equals(Plugin.Permissions.Abstractions.Permission.Contacts))
                {
                    myPermissions.contactsPerm = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Contacts);
                    if (myPermissions.contactsPerm != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Contacts });
                        myPermissions.contactsPerm = results[Plugin.Permissions.Abstractions.Permission.Contacts];
                    }
                }

                if (permissionRequest.Equals(Plugin.Permissions.Abstractions.Permission.Storage))
                {
                    myPermissions.storagePerm = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                    if (myPermissions.storagePerm != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Storage });
                        myPermissions.storagePerm = results[Plugin.Permissions.Abstractions.Permission.Storage];
                    }
                }
                Lock = false;
                return myPermissions;
            } catch (Exception e)
            {
                DependencyService.Get<IReadFiles>().addRecord("login.cs¦Permission Error: " + e);
                Lock = false;
                // Callers get null instead of a status object and must check for it.
                return null;
            }
        }
    }
}
