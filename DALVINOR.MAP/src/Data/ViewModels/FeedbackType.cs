/*
 * Kind of feedback: unspecified, a suggestion or a problem report.
 */
namespace DALVINOR.MAP.Data.ViewModels
{
    public enum FeedbackType
    {
        NotSpecified,
        Suggestion,
        Problem
    }
}
