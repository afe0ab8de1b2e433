/*
 * Runs command-line maintenance on the database file named by the sole argument: it starts the
 * maintenance object's asynchronous run, then polls its busy flag each second while event handlers
 * echo progress and completion to the console.
 */
using System;
using System.ComponentModel;
using System.Threading;
using GalvaNex.Database;

namespace PrisaZo
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any other argument count prints usage and exits.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage example: acsdatabasemaintanercmd.exe databasefilename");
                return;
            }

            var pathToDatabase = args[0];

            Maintenance maintenance = new Maintenance();
            // Handlers are attached before starting so early events are printed.
            maintenance.MaintenanceProgress += maintenance_MaintenanceProgress;
            maintenance.MaintenanceMinimumVersionUpgrade += maintenance_MaintenanceMinimumVersionUpgrade;
            maintenance.MaintenanceCompleted += maintenance_MaintenanceCompleted;

            Console.WriteLine("Starting maintenance");
            maintenance.StartMaintenanceAsync(pathToDatabase);

            var stillLoop = 0;
            while (maintenance.IsBusy)
            {
                // Post-increment tests the old count, so the message prints on passes 0, 60, 120
                // and so on, roughly once a minute with the one-second sleep.
                if ((stillLoop++ % 60) == 0)
                {
                    Console.WriteLine("Still working");
                }

                Thread.Sleep(1000);
            }

            Console.WriteLine("Stopping maintenance");
        }

        static void maintenance_MaintenanceCompleted(object sender, MaintenanceEventArgs e)
        {
            Console.WriteLine("Maintenance complete!");
        }

        static void maintenance_MaintenanceMinimumVersionUpgrade(object sender, CancelEventArgs e)
        {
            Console.WriteLine("Cancel event: Minimum Version Upgrade");
        }

        static void maintenance_MaintenanceProgress(object sender, MaintenanceProgressEventArgs e)
        {
            foreach (var message in e.Messages)
            {
                Console.WriteLine(message);
            }
        }
    }
}
