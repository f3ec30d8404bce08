/*
 * Builds transient-error detection strategies for the Enterprise Library retry block. The returned
 * object reports an exception as transient when it is of the given type, or of either of two
 * types, including subclasses.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public static class ErrorDetectionStrategy
    {
        public static ITransientErrorDetectionStrategy On<T>() where T : Exception
        {
            return new ExceptionTypeErrorDetectionStrategy<T>();
        }

        public static ITransientErrorDetectionStrategy On<T1, T2>() where T1 : Exception where T2 : Exception
        {
            return new TwoExceptionTypeErrorDetectionStrategy<T1, T2>();
        }
    }

    public class ExceptionTypeErrorDetectionStrategy<T> : ITransientErrorDetectionStrategy where T : Exception
    {
        public bool IsTransient(Exception ex)
        {
            // The is test also matches derived exception types and returns false for a null
            // exception.
            return ex is T;
        }
    }

    public class TwoExceptionTypeErrorDetectionStrategy<T1, T2> : ITransientErrorDetectionStrategy where T1 : Exception where T2 : Exception
    {
        public bool IsTransient(Exception ex)
        {
            return ex is T1 || ex is T2;
        }
    }
}
