/*
 * Stresses one FLogger instance with two threads at once: the main thread logs a fixed debug
 * message every 21 ms while a second thread logs a fixed error message every 37 ms, each for a
 * million iterations.
 */
using System;
using FLogger4net;

namespace Flogger4netTest
{
    class Program
    {
        static void Main(string[] args)
        {
            var client = new testClass();
            client.mainWrite();
            Console.ReadKey();
        }
    }

    class testClass
    {
        FLogger ff = null;

        public testClass()
        {
            ff = FLogger.getInstance();
        }

        public void mainWrite()
        {
            System.Threading.Thread thd = new System.Threading.Thread(threadWrite);
            // Started before the loop below so that both threads write concurrently.
            thd.Start();

            // At 21 ms per pass, this loop blocks Main for roughly six hours before ReadKey is
            // reached.
            for (int i = 0; i < 1000000; i++)
            {
                ff.debug("咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔咔");
                System.Threading.Thread.Sleep(21);
            }
        }

        void threadWrite()
        {
            for (int i = 0; i < 1000000; i++)
            {
                ff.error("鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅鹅哦哦饿");
                System.Threading.Thread.Sleep(37);
            }
        }

    }
}
