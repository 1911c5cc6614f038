/*
 * Holds the state of the guest-facing payment window: order details, a status message, a
 * background brush and a QR code image built from QrLink. Each bound property setter raises
 * OnPropertyChanged so the view follows changes. The four Show methods switch the window between
 * its waiting, paid, cancelled and no-connection looks. Each sets colour, message and visibility
 * and regenerates the QR code in matching colours. The paid and cancelled looks also close the
 * window after six seconds.
 */
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.ViewModels;
using QRCoder;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Point = System.Windows.Point;

namespace Plugin.ZendeNix.App.Wpf.Models
{
    public class GuestPaymentPopupModel : BaseModel
    {
        private DrawingImage _qrCodeSource;
        private decimal _price;
        private string _companyName;
        private DateTime _createTime;
        private int _orderNumber;
        private Visibility _gratitudeVisibility;
        private Visibility _qrCodeVisibility;
        private string _message;
        private SolidColorBrush _backGroundColor;

        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                _companyName = value;
                OnPropertyChanged(nameof(CompanyName));
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public int OrderNumber
        {
            get
            {
                return _orderNumber;
            }
            set
            {
                _orderNumber = value;
                OnPropertyChanged(nameof(OrderNumber));
            }
        }

        public DateTime CreateTime
        {
            get
            {
                return _createTime;
            }
            set
            {
                _createTime = value;
                OnPropertyChanged(nameof(CreateTime));
            }
        }

        public decimal Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                OnPropertyChanged(nameof(Price));
            }
        }

        /// <summary>
        /// QrLink raises no change notification. It is only read when a Show method renders the QR
        /// code, so changing it has no visible effect until the next Show call.
        /// </summary>
        public string QrLink
        {
            get;
            set;
        }

        public SolidColorBrush BackGroundColor
        {
            get
            {
                return _backGroundColor;
            }
            set
            {
                _backGroundColor = value;
                OnPropertyChanged(nameof(BackGroundColor));
            }
        }

        public Visibility GratitudeVisibility
        {
            get
            {
                return _gratitudeVisibility;
            }
            set
            {
                _gratitudeVisibility = value;
                OnPropertyChanged(nameof(GratitudeVisibility));
            }
        }

        public Visibility QrCodeVisibility
        {
            get
            {
                return _qrCodeVisibility;
            }
            set
            {
                _qrCodeVisibility = value;
                OnPropertyChanged(nameof(QrCodeVisibility));
            }
        }

        public DrawingImage QrCodeSource
        {
            get
            {
                return _qrCodeSource;
            }
            set
            {
                _qrCodeSource = value;
                OnPropertyChanged(nameof(QrCodeSource));
            }
        }

        public GuestPaymentPopupModel(
            string companyName,
            int orderNumber,
            DateTime createTime,
            decimal price,
            string qrLink)
        {
            CompanyName = companyName;
            OrderNumber = orderNumber;
            CreateTime = createTime;
            Price = price;
            QrLink = qrLink;
            // QrLink must already be assigned here, because ShowYesInternet renders it into the
            // first QR code.
            ShowYesInternet();
        }

        /// <summary>
        /// Encodes plainText at the lowest error-correction level (L) and draws it as a vector
        /// DrawingImage with 10 units per module and the quiet zone included. Dark modules use
        /// darkColorHex and light ones use lightColorHex. It also makes the code visible, so a
        /// caller that wants it hidden must collapse it afterwards.
        /// </summary>
        public void SetQrCode(string plainText, string darkColorHex, string lightColorHex)
        {
            var qrGenerator = new QRCodeGenerator();
            var qrCodeData = qrGenerator.CreateQrCode(plainText, QRCodeGenerator.ECCLevel.L);
            var qrCode = new XamlQRCode(qrCodeData);
            var image = qrCode.GetGraphic(10, darkColorHex, lightColorHex, true);
            QrCodeSource = image;
            QrCodeVisibility = Visibility.Visible;
        }

        public void ShowGratitude()
        {
            // ARGB 255,0,176,118 equals the light hex #FF00B076 passed below, so the QR code's
            // light modules blend into the background.
            var color = System.Windows.Media.Color.FromArgb(255, 0, 176, 118);
            BackGroundColor = new SolidColorBrush(color);
            Message = "Оплачено".ToUpper();
            GratitudeVisibility = Visibility.Visible;
            QrCodeVisibility = Visibility.Visible;
            SetQrCode(QrLink, "#FFffffff", "#FF00B076");

            // The delay runs on a thread-pool thread so the UI thread is not blocked for six
            // seconds. Close is marshalled through the window's Dispatcher because a WPF window
            // may only be touched on its own thread. Any exception is logged, not rethrown.
            Task.Run(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(6));
                    ViewModel.Window.Dispatcher.Invoke(ViewModel.Window.Close);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                }
            });
        }

        public void ShowCancel()
        {
            var color = System.Windows.Media.Color.FromArgb(255, 213, 69, 69);
            BackGroundColor = new SolidColorBrush(color);
            Message = "Отмена".ToUpper();
            GratitudeVisibility = Visibility.Visible;
            QrCodeVisibility = Visibility.Visible;
            SetQrCode(QrLink, "#FFffffff", "#FFD54545");

            // Same six-second delayed close as ShowGratitude, with failures logged the same way.
            Task.Run(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(6));
                    ViewModel.Window.Dispatcher.Invoke(ViewModel.Window.Close);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                }
            });
        }

        public void ShowNoInternet()
        {
            var color = System.Windows.Media.Color.FromArgb(255, 213, 69, 69);
            BackGroundColor = new SolidColorBrush(color);
            Message = "Нет доступа к ZendeNix".ToUpper();
            GratitudeVisibility = Visibility.Visible;
            // The code is still regenerated in the red palette but then collapsed. SetQrCode makes
            // it visible, so the Collapsed line must stay after the SetQrCode call.
            SetQrCode(QrLink, "#FFffffff", "#FFD54545");
            QrCodeVisibility = Visibility.Collapsed;
        }

        public void ShowYesInternet()
        {
            // Gives a black background and a QR code whose light modules are also black
            // (#FF000000). The constructor shows this look while waiting for payment.
            var color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            BackGroundColor = new SolidColorBrush(color);
            Message = "Ожидание платежа".ToUpper();
            GratitudeVisibility = Visibility.Visible;
            QrCodeVisibility = Visibility.Visible;
            SetQrCode(QrLink, "#FFffffff", "#FF000000");
        }

        /// <summary>
        /// Releases the image, strings and brush only when disposing is true, then lets the base
        /// class do its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _qrCodeSource = null;
                _companyName = null;
                _message = null;
                _backGroundColor = null;
            }
            base.Dispose(disposing);
        }
    }
}
