/*
 * Start ignores its format and arguments and returns null, and Dispose has an empty body.
 */
using System;

namespace TalviNia
{
    class Benchmark : IDisposable
    {
        public static Benchmark Start(string format, params Object[] args)
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
