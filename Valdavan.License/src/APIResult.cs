/*
 * Carries one web call's outcome: a typed value, a success flag, error text and license-problem
 * text.
 */
namespace Valdavan.License
{
    public class APIResult<T>
    {
        public T Result { get; set; }
        public string Error { get; set; }
        public bool Success { get; set; }
        public string LicenseProblem { get; set; }
    }
}
