/*
 * Defines an argument-free exception type built on ApplicationException's default constructor.
 */
using System;

namespace SolbeLor.SpectanoEngine.Data
{
    public class DiranaCalculationErrorException : ApplicationException
    {
        public DiranaCalculationErrorException() : base()
        {
        }
    }
    
}
