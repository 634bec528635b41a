/*
 * NUnit attribute that decides a test's outcome by the exception it throws rather than by whether
 * it completes. Wrap gives NUnit an ExpectedExceptionCommand, which runs the inner command and
 * unwraps whatever it throws. The command then compares that exception with the type, type name
 * and message stored in the attribute, and records success or failure itself.
 */
using System;
using System.Reflection;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Commands;

namespace Obtario.Obex.Tests
{
    /// <summary>
    /// The test passes only when it throws an exception of exactly the given type, and with
    /// exactly the given message where one is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ExpectedExceptionAttribute : NUnitAttribute, IWrapTestMethod
    {
        /// <summary>
        /// Null when the attribute was built from a full type name; then only the name is compared.
        /// </summary>
        readonly Type m_type;
        readonly string m_typeName;
        readonly string m_message;

        public ExpectedExceptionAttribute(Type exceptionType)
            : this(exceptionType, null)
        {
        }

        public ExpectedExceptionAttribute(Type exceptionType, string message)
        {
            m_type = exceptionType;
            m_typeName = exceptionType.FullName;
            m_message = message;
        }

        public ExpectedExceptionAttribute(string exceptionFullName, string message)
        {
            m_typeName = exceptionFullName;
            m_message = message;
        }

        public TestCommand Wrap(TestCommand command)
        {
            return new ExpectedExceptionCommand(command, this);
        }

        class ExpectedExceptionCommand : DelegatingTestCommand
        {
            readonly ExpectedExceptionAttribute m_expected;

            public ExpectedExceptionCommand(TestCommand inner, ExpectedExceptionAttribute expected)
                : base(inner)
            {
                m_expected = expected;
            }

            public override TestResult Execute(TestExecutionContext context)
            {
                Exception caught = null;
                try {
                    innerCommand.Execute(context);
                } catch (Exception ex) {
                    caught = ex;
                    // Exceptions from the test body may arrive wrapped by NUnit or by reflection.
                    // The loop follows inner exceptions down to the first one not of those kinds,
                    // or to one with no inner exception.
                    while ((caught is NUnitException || caught is TargetInvocationException)
                            && caught.InnerException != null) {
                        caught = caught.InnerException;
                    }
                    // Assertion and other result-state exceptions are rethrown as first caught. A
                    // failing assert inside the test therefore keeps its own outcome instead of
                    // being judged as the expected exception.
                    if (caught is ResultStateException) {
                        throw;
                    }
                }
                string expectedName = m_expected.m_typeName;
                if (caught == null) {
                    context.CurrentResult.SetResult(ResultState.Failure,
                        "Expected " + expectedName + " but no exception was thrown.");
                } else if (caught.GetType().FullName != expectedName
                        || (m_expected.m_type != null && caught.GetType() != m_expected.m_type)) {
                    context.CurrentResult.SetResult(ResultState.Failure,
                        "Expected " + expectedName + " but got " + caught.GetType().FullName
                        + ": " + caught.Message, caught.StackTrace);
                } else if (m_expected.m_message != null && caught.Message != m_expected.m_message) {
                    context.CurrentResult.SetResult(ResultState.Failure,
                        "Expected message <" + m_expected.m_message + "> but got <" + caught.Message + ">.",
                        caught.StackTrace);
                } else {
                    context.CurrentResult.SetResult(ResultState.Success);
                }
                return context.CurrentResult;
            }
        }
    }
}
