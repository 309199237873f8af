namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// 
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// 
        /// </summary>
        public enum ValidResults
        {
            /// <summary>
            /// 
            /// </summary>
            None,

            /// <summary>
            /// 
            /// </summary>
            Passed,

            /// <summary>
            /// 
            /// </summary>
            Failed,

            /// <summary>
            /// 
            /// </summary>
            OverAmountWarning,

            /// <summary>
            /// 
            /// </summary>
            OverDateWarning,

            // Used by Submit and Client when you have "pending per diem waiver tip amount"
            /// <summary>
            /// 
            /// </summary>
            OverTipWarning,

            /// <summary>
            /// 
            /// </summary>
            OverAmountAndTipWarning,
            Error,
            ValidationFailed,
            ValidationOverCapFoundSubmitted,
            WarningMessage
        }

        /// <summary>
        /// 
        /// </summary>
        public string ValidationFailedMessage { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string ValidationOverCapAmountWarningMessage { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public decimal CapAmount { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ValidResults Result { get; set; }

        /// <summary>
        /// Used to quickly get a Passed validation result without needing to explicitly set the Result in the code.
        /// </summary>
        /// <returns>ValidaionResult with Result set to Passed.</returns>
        public static ValidationResult GetValidationSuccessResult()
        {
            // CapAmount stays 0 and both messages stay null on a pass.
            return new ValidationResult() { Result = ValidResults.Passed };
        }

        /// <summary>
        /// Used to quickly get a Failed result with an error message being displayed in the Validation window.
        /// </summary>
        /// <param name="error">Error that will be displayed in the Validation window.</param>
        /// <returns>ValidaionResult with Result set to Failed.</returns>
        public static ValidationResult GetValidationErrorResult(string error)
        {
            // Only ValidationFailedMessage is set; the warning message stays null.
            return new ValidationResult() { Result = ValidResults.Failed, ValidationFailedMessage = error };
        }

        /// <summary>
        /// Used to quickly get an OverAmountWarning result with a warning message being displayed in the Validation window.
        /// </summary>
        /// <param name="error">Error that will be displayed in the Validation window.</param>
        /// <param name="capAmount"></param>
        /// <returns>
        /// ValidaionResult with Result set to OverAmountWarning.
        /// </returns>
        public static ValidationResult GetValidationOverAmountWarningResult(string error, decimal capAmount)
        {
            // The warning text goes in ValidationOverCapAmountWarningMessage, not
            // ValidationFailedMessage, so the UI can tell a warning from a failure. CapAmount
            // holds the limit that was passed.
            return new ValidationResult() { Result = ValidResults.OverAmountWarning, CapAmount = capAmount, ValidationOverCapAmountWarningMessage = error };
        }

        // Used by Submit and Client when you have "pending per diem waiver tip amount"
        /// <summary>
        /// 
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public static ValidationResult GetValidationOverTipWarningResult(string error)
        {
            // Uses the same warning message field as the amount warning, but CapAmount stays 0.
            return new ValidationResult() { Result = ValidResults.OverTipWarning, ValidationOverCapAmountWarningMessage = error };
        }

        // Used by Submit and Client when you have "pending per diem waiver tip amount"
        /// <summary>
        /// 
        /// </summary>
        /// <param name="error"></param>
        /// <param name="capAmount"></param>
        /// <returns></returns>
        public static ValidationResult GetValidationOverAmountAndTipWarningResult(string error, decimal capAmount)
        {
            // Covers both limits at once: CapAmount is set and one shared message holds the text
            // for both warnings.
            return new ValidationResult() { Result = ValidResults.OverAmountAndTipWarning, CapAmount = capAmount, ValidationOverCapAmountWarningMessage = error };
        }
    }
}
