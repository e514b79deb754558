/*
 * Shows install progress in a fixed-size window whose write-only properties set the title, version
 * text, disclaimer, footer, splash image and progress display. Each setter passes its change to
 * EnVentana, which queues it on the window's thread when called from another one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FenlaVelNetcore
{
    public partial class InstallWindow : Form
    {
        public InstallWindow()
        {
            InitializeComponent();
        }

        // Program asigna los valores desde otro hilo: cada cambio se hace en el hilo de la ventana.
        void EnVentana(Action accion)
        {
            // BeginInvoke queues without waiting, so a setter called from another thread returns
            // before the control changes.
            if (InvokeRequired) BeginInvoke(accion);
            else accion();
        }

        public string version
        {
            // Null or empty gives a blank label; "2.1.0" gives "Versión 2.1.0".
            set { EnVentana(() => labelVersion.Text = string.IsNullOrEmpty(value) ? "" : "Versión " + value); }
        }

        public string nextversion
        {
            set { EnVentana(() => Text = "Instalación de la versión " + value); }
        }

        public string Footer
        {
            set { EnVentana(() => labelFooter.Text = value); }
        }

        public string TextDisclaimer
        {
            set { EnVentana(() => labelDisclaimer.Text = value); }
        }

        public byte[] imagen
        {
            // Null clears the picture; otherwise the bytes are decoded by Image.FromStream, which
            // needs its stream to stay readable while the image is in use.
            set { EnVentana(() => pictureImagen.Image = value == null ? null : Image.FromStream(new MemoryStream(value))); }
        }

        public string marqueeText
        {
            set { EnVentana(() => labelMarquee.Text = value); }
        }

        public bool showProgressBar
        {
            set
            {
                EnVentana(() =>
                {
                    // True shows a determinate Blocks bar and hides the marquee label; false
                    // animates the bar and shows the label.
                    progressBar.Style = value ? ProgressBarStyle.Blocks : ProgressBarStyle.Marquee;
                    labelMarquee.Visible = !value;
                });
            }
        }

        public int Progress
        {
            // The value must lie within the bar's Minimum and Maximum, 0 and 100 by default, or
            // ProgressBar throws on the window's thread, not in the caller.
            set { EnVentana(() => progressBar.Value = value); }
        }
    }
}
