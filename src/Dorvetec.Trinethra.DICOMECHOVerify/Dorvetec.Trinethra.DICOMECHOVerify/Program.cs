/*
 * Console entry point that takes the client AE title, remote AE title, host and port from the four
 * arguments, prints whether the echo succeeded, then waits for Enter.
 */
using System;
using System.IO;

namespace Dorvetec.Trinethra.DICOMECHOVerify
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Console.WriteLine("Please wait...");

                // Fewer than four arguments or a non-numeric port throws here, and the catch below
                // reports that as a failure and logs it to log.txt.
                if (EchoVerify.ToEchoVerifyForSCU(args[0], args[1], args[2], Convert.ToInt32(args[3])))
                {
                    Console.WriteLine("ECHO-Successfull..");
                }
                else
                {
                    Console.WriteLine("ECHO-failure..");
                }

            }
            catch (System.Exception ex)
            {

                Console.WriteLine("ECHO-failure..");
                using (StreamWriter w = new StreamWriter("log.txt", true))
                {
                    w.WriteLine("Info: " + ex.Message);

                }

            }

            Console.WriteLine("Press Enter key to continue..");
            Console.ReadLine();

        }
    }
}
