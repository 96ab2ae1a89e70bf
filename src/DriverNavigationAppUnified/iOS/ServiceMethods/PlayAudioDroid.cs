/*
 * Plays one of the app's sounds by matching the given file name against a fixed set of names. Each
 * name starts a player that MainActivity keeps in a static field. Matching uses string.Equals, so
 * it is exact and case-sensitive. A name outside the set plays nothing, and a null name throws on
 * the first Equals call.
 */
using System;
using DriverNavigationApp.Interfaces;
using DriverNavigationAppUnified.iOS.ServiceMethods;
using DriverNavigationApp.AppService;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using Android.Media;
using driverNavigationApp.Android;

[assembly: Xamarin.Forms.Dependency(typeof(PlayAudioDroid))]

namespace DriverNavigationAppUnified.iOS.ServiceMethods
{
    public class PlayAudioDroid : IPlayAudio
    {     
        public void PlaySound(string fileName)
        {
            // The checks are separate ifs rather than else-ifs, but every name differs, so at most
            // one player starts for each call.
            if (fileName.Equals("disabled.mp3"))
            {
                MainActivity._disabled.Start();
            }
            if (fileName.Equals("enabledF.mp3"))
            {
                MainActivity._enabledF.Start();
            }
            if (fileName.Equals("nJobReceived.mp3"))
            {
                MainActivity._newJobF.Start();
            }
            if (fileName.Equals("nUpdateReceived.mp3"))
            {
                MainActivity._newUpdate.Start();
            }
            if (fileName.Equals("pickUpF.mp3"))
            {
                MainActivity._pickUpF.Start();
            }
            if (fileName.Equals("arrived.mp3"))
            {
                MainActivity._arrived.Start();
            }
            if (fileName.Equals("arrived_AUTO.mp3"))
            {
                MainActivity._arrivedAuto.Start();
            }
            // The countdown loops in showCustomDialog start this same tick player.
            if(fileName.Equals("tick.mp3"))
            {
                MainActivity._tickPlayer.Start();
            }
            // Unlike the other names, this one has no ".mp3" extension, so "swoosh.mp3" plays
            // nothing.
            if(fileName.Equals("swoosh"))
            {
                MainActivity._swoosh.Start();
            }
            if (fileName.Equals("error.mp3"))
            {
                MainActivity._error.Start();
            }
            if (fileName.Equals("noteArrived.mp3"))
            {
                MainActivity._noteArrived.Start();
            }
            if (fileName.Equals("POB_Auto_Detected.mp3"))
            {             
                MainActivity._pobAuto.Start();             
            }      
        }
    }
}
