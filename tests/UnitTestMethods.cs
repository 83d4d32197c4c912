/*
 * Cases finds the methods and passes only their declaring type's full name and their method name.
 * Runs looks each method up again from those strings and invokes it with no arguments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Xunit;

/// <summary>
/// Runs every [UnitTest] method of the main assembly, each as its own case.
/// </summary>
public class UnitTestMethods
{
    const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static IEnumerable<object[]> Cases() =>
        typeof(UnitTest).Assembly.GetTypes()
            .SelectMany(type => type.GetMethods(AnyStatic))
            .Where(method => method.IsDefined(typeof(UnitTest)))
            .Select(method => new object[] { method.DeclaringType.FullName, method.Name });

    [Theory]
    [MemberData(nameof(Cases))]
    public void Runs(string className, string methodName)
    {
        var method = typeof(UnitTest).Assembly.GetType(className).GetMethod(methodName, AnyStatic);
        try
        {
            method.Invoke(null, null);
        }
        catch (TargetInvocationException e)
        {
            // Rethrows the method's own exception with its original stack trace, so a failing case
            // reports that exception rather than the reflection wrapper.
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}
