/*
 * Starts the application. It first checks for a named global mutex and shows a message and exits
 * if one already exists; this code only opens the mutex and never creates it. It then shows
 * MainForm and runs a message loop with no main form, so closing the form alone does not end the
 * loop. Any exception from the form or the loop is swallowed.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace GardeVik
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Looks up strings by the base name "PelbeRex.Resources" in this assembly.
            ResourceManager Resources = new ResourceManager("PelbeRex.Resources", Assembly.GetExecutingAssembly());
            Mutex gardevikMutex;
            string mutexName = @"Global\GardeVik_Lock";                   // задание имени для глобального мьютекса.

            // если запущена другая копия программы -> MessageBox
            // и закрытие текущей копии программы
            try
            {
                // Throws WaitHandleCannotBeOpenedException when no such mutex exists; the empty
                // catch below treats that as "no other copy running".
                gardevikMutex = Mutex.OpenExisting(mutexName);
                if (gardevikMutex != null)
                {
                    MessageBox.Show(Resources.GetString("GARDEVIK_STARTED"), "GardeVik", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    Environment.Exit(0);
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
            }

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                MainForm AHMainForm = new MainForm();
                AHMainForm.Show();
                // With no form argument the loop keeps running until Application.Exit or
                // ExitThread is called.
                Application.Run();
            }
            catch
            {
            }
        }
    }
}
