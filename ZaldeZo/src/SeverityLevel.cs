/*
 * Four severity levels numbered 0 to 3, with Low first and Exclamation last.
 */
namespace ZaldeZo
{
    public enum SeverityLevel {
        Low,
        Medium,
        High,
        Exclamation,
    }
}
