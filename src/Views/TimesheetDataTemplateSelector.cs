/*
 * Chooses the cell template for each timesheet item by matching the item's exact runtime type
 * against seven item models. The constructor builds one template per model, and every item of the
 * same type reuses that template. Null items and types outside the seven get null.
 */
using System;
using Android.Views;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Essentials;
using System.Reactive.Linq;
using Plugin.BLE.Abstractions.Exceptions;
using Microsoft.AppCenter.Analytics;
using Plugin.DeviceInfo;
using Plugin.BLE.Abstractions;
using Plugin.Media.Abstractions;

namespace CalroMex.Views
{
    public class TimesheetDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template is built once per selector and then shared by every item of its type.
        /// </summary>
        readonly DataTemplate shotDataTemplate;
        readonly DataTemplate scriptActionTemplate;
        readonly DataTemplate parExpiredTemplate;
        readonly DataTemplate totalsTemplate;
        readonly DataTemplate shotParExpiredTemplate;
        readonly DataTemplate imagePreviewTemplate;
        readonly DataTemplate recoverShotTemplate;

        public TimesheetDataTemplateSelector()
        {
            this.shotDataTemplate = new DataTemplate(typeof(ShotViewCell));
            this.scriptActionTemplate = new DataTemplate(typeof(ScriptActionViewCell));
            this.parExpiredTemplate = new DataTemplate(typeof(ParExpiredViewCell));
            this.totalsTemplate = new DataTemplate(typeof(TotalsViewCell));
            this.shotParExpiredTemplate = new DataTemplate(typeof(ShotParExpiredViewCell));
            this.imagePreviewTemplate = new DataTemplate(typeof(ImagesViewCell));
            this.recoverShotTemplate = new DataTemplate(typeof(ReconnectIndicator));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item has no type to match, so no template is chosen.
            if (item == null)
            {
                return null;
            }

            // The tests below use == on exact types, so a subclass of a listed model matches none
            // of them. Since at most one test can be true, their order does not change the result.
            Type itemType = item.GetType();

            if (itemType == typeof(Models.ShotTimerItem))
            {
                return this.shotDataTemplate;
            }
            if (itemType == typeof(Models.ScriptActionTimerItem))
            {
                return this.scriptActionTemplate;
            }
            if (itemType == typeof(Models.ParExpiredTimerItem))
            {
                return this.parExpiredTemplate;
            }
            if (itemType == typeof(Models.TotalsTimerItem))
            {
                return this.totalsTemplate;
            }
            if (itemType == typeof(Models.ShotParExpiredTimerItem))
            {
                return this.shotParExpiredTemplate;
            }
            if (itemType == typeof(Models.ImagesPreviewTimerItem))
            {
                return this.imagePreviewTemplate;
            }
            if (itemType == typeof(Models.RecoverShotTimerItem))
            {
                return this.recoverShotTemplate;
            }
            // Reached for any type other than the seven listed.
            return null;
        }
    }
}
