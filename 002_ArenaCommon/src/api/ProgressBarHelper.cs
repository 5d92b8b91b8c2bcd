/*
 * Drives a WPF progress bar and label from one static BackgroundWorker, so all the state is shared
 * and one bar is served at a time. setupProgressBar stores the controls and message and resets the
 * bar through its dispatcher. It then cancels any earlier run, waits for it to end, hooks the
 * handlers again and starts the worker when value is positive. The worker reports every 250 ms
 * until cancelled, and each report copies the counter and any pending message to the controls. The
 * incrementProgressBar overloads only change that shared state.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Forms;

namespace ArenaCommon.api
{
    public class ProgressBarHelper
    {

        private static System.ComponentModel.BackgroundWorker bgWorker = new BackgroundWorker();
        private static System.Windows.Controls.ProgressBar pBar;
        private static System.Windows.Controls.Label pLabel;
        private static string message;
        private static int progressValue = 0;

        public static void setupProgressBar(System.Windows.Controls.ProgressBar progressBar, System.Windows.Controls.Label processingLabel, string mess, int value)
        {
            pBar = progressBar;
            pLabel = processingLabel;
            message = mess;

            // A negative value makes the bar indeterminate; zero leaves it determinate with its
            // old maximum and, below, starts no worker.
            pBar.Dispatcher.Invoke(new MethodInvoker(() => pBar.IsIndeterminate = value < 0));
            if (value > 0)
            {
                pBar.Dispatcher.Invoke(new MethodInvoker(() => pBar.Maximum = value));
            }
            pBar.Dispatcher.Invoke(new MethodInvoker(() => pBar.Value = 0));
            pLabel.Dispatcher.Invoke(new MethodInvoker(() => pLabel.Content = (Object)mess));
            progressValue = 0;
            bgWorker.WorkerSupportsCancellation = true;
            // Asks an earlier run's loop to stop; the wait below then spins until it has ended,
            // because RunWorkerAsync cannot start while the worker is busy.
            bgWorker.CancelAsync();
            bgWorker.WorkerReportsProgress = true;
            // The handlers are taken off before they are added, so the worker holds each once.
            bgWorker.DoWork -= new DoWorkEventHandler(backgroundWorker1_DoWork);
            bgWorker.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            bgWorker.ProgressChanged -= new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);

            while (bgWorker.IsBusy)
            {
                System.Threading.Thread.Sleep(10);
            }
            if (value > 0)
            {
                // Started through the bar's dispatcher so the worker's progress events come back
                // on that UI thread, where pBar and pLabel may be touched.
                pBar.Dispatcher.Invoke(new MethodInvoker(() => bgWorker.RunWorkerAsync()));
            }
        }

        private static void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!bgWorker.CancellationPending)
            {
                // The reported 10 is ignored; the handler shows progressValue instead.
                bgWorker.ReportProgress(10);
                System.Threading.Thread.Sleep(250);
            }
        }

        private static void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pBar.Value = progressValue;
            // A null message, left by the parameterless increment, keeps the label's current text.
            if (message != null)
            {
                pLabel.Content = message;
            }
        }

        public static void incrementProgressBar()
        {
            // Only the counter changes here; the bar shows it on the next report, up to 250 ms
            // later.
            progressValue++;
            message = null;
        }

        public static void incrementProgressBar(string mess)
        {
            progressValue++;
            message = mess;
        }
    }
}
