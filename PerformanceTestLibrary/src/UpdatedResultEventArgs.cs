/*
 * Declares the delegate signature for test-result update notifications.
 */
namespace PerformanceTestLibrary
{
    public delegate void updatedTestResult(object sender, UpdatedResultEventArgs arg);
}
