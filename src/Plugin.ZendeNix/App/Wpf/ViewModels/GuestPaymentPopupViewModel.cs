/*
 * Forwards the guest payment window's bindings to GuestPaymentPopupModel. Getters return a fixed
 * fallback whenever Model is null. Setters write straight to the model, whose own setters raise
 * the change notifications.
 */
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.Models;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Plugin.ZendeNix.App.Wpf.ViewModels
{
    public class GuestPaymentPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Null when the base model is missing or of another type, because of the as cast.
        /// </summary>
        public new GuestPaymentPopupModel Model
        {
            get
            {
                return base.Model as GuestPaymentPopupModel;
            }
        }

        public string CompanyName
        {
            get
            {
                return Model?.CompanyName;
            }
            set
            {
                Model.CompanyName = value;
            }
        }

        public string Message
        {
            get
            {
                return Model?.Message;
            }
            set
            {
                Model.Message = value;
            }
        }

        public int OrderNumber
        {
            get
            {
                return Model?.OrderNumber ?? 0;
            }
            set
            {
                Model.OrderNumber = value;
            }
        }

        public DateTime CreateTime
        {
            get
            {
                // With no model the fallback is the current local time, so the value differs on
                // each read.
                return Model?.CreateTime ?? DateTime.Now;
            }
            set
            {
                Model.CreateTime = value;
            }
        }

        public decimal Price
        {
            get
            {
                return Model?.Price ?? decimal.Zero;
            }
            set
            {
                Model.Price = value;
            }
        }

        public SolidColorBrush BackGroundColor
        {
            get
            {
                // default(Color) has all four channels at zero, so the fallback brush is fully
                // transparent.
                return Model?.BackGroundColor ?? new SolidColorBrush(default(Color));
            }
            set
            {
                Model.BackGroundColor = value;
            }
        }

        /// <summary>
        /// Read from the plugin config, not the model. A null EnabledLogo counts as enabled, so
        /// only an explicit false hides the logo. The value is computed on each read and raises no
        /// change notification here.
        /// </summary>
        public Visibility LogoVisibility
        {
            get
            {
                return
                (PluginContext.ZendeNixConfig.EnabledLogo ?? true)
                ? Visibility.Visible
                : Visibility.Collapsed;
            }
        }

        public Visibility GratitudeVisibility
        {
            get
            {
                return Model?.GratitudeVisibility ?? Visibility.Visible;
            }
            set
            {
                Model.GratitudeVisibility = value;
            }
        }

        public Visibility QrCodeVisibility
        {
            get
            {
                return Model?.QrCodeVisibility ?? Visibility.Visible;
            }
            set
            {
                Model.QrCodeVisibility = value;
            }
        }

        public DrawingImage QrCodeSource
        {
            get
            {
                return Model?.QrCodeSource;
            }
            set
            {
                Model.QrCodeSource = value;
            }
        }
    }
}
