using System;
namespace CaltaRix.Framework.Data.SQLServer
{
    /// <summary>
    /// Custom Attribute For Setting Value Validation Information instead of using
    /// Improper Regular Exist classes and throwing Generic Exceptions
    /// </summary>
    public class AutoValidation : Attribute
    {
        #region Private Fields
        /// <summary>
        /// Defaults to false, so a field is treated as not nullable unless the attribute sets
        /// AllowNull = true.
        /// </summary>
        private bool allowNull;
        #endregion
        #region Public Properties
        /// <summary>
        /// Setting To Determine the field is Nullable or Not
        /// </summary>
        public bool AllowNull
        {
            get
            {
                return allowNull;
            }

            set
            {
                allowNull = value;
            }
        }

        #region Private Fields
        /// <summary>
        /// Only meaningful when Type is Custom; other validation types leave it unused.
        /// </summary>
        private string expression;
        #endregion
        /// <summary>
        /// Custom Validation Regular Expression which will be getting validated
        /// if the Validation Type Is Set To Custom
        /// </summary>
        public string Expression
        {
            get
            {
                return expression;
            }

            set
            {
                expression = value;
            }
        }

        #region Private Fields
        private string errorMessage;
        #endregion
        /// <summary>
        /// If The Validation Type Is Set To Custom The Error Message Will Be the Message that will be getting Displayed
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }

            set
            {
                errorMessage = value;
            }
        }
        #region Private Fields
        /// <summary>
        /// Defaults to ValidationType.String, because the enum's zero value is String.
        /// </summary>
        private ValidationType type;
        #endregion

        /// <summary>
        /// Validation Type That Will Determine How The Validation Is Gonna Happen
        /// </summary>
        public ValidationType Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        #region Private Fields
        /// <summary>
        /// Only meaningful when Type is NumberIsBiggerThan. It defaults to 0 when the attribute
        /// does not set it.
        /// </summary>
        private decimal numberIsBiggerThen;
        #endregion

        /// <summary>
        /// If The Validation Type Is NumberIsBiggerThan .
        /// The Number Which Must Be Compared with is Going To Be Set By This Integer
        /// </summary>
        public decimal NumberIsBiggerThen
        {
            get
            {
                return numberIsBiggerThen;
            }

            set
            {
                numberIsBiggerThen = value;
            }
        }

        #region Private Fields
        /// <summary>
        /// Only meaningful when Type is NumberIsLessThan. It defaults to 0 when the attribute does
        /// not set it.
        /// </summary>
        private decimal numberIsLessThen;
        #endregion
        /// <summary>
        /// If The Validion Type Is NumberIsLessthan.
        /// THe Number Which Must Be Compared With Is Going To Be Set By This Integer
        /// </summary>
        public decimal NumberIsLessThen
        {
            get
            {
                return numberIsLessThen;
            }

            set
            {
                numberIsLessThen = value;
            }
        }

        #endregion
        #region Public Enumerator
        /// <summary>
        /// Validation Type Which Will Determine How The 
        /// Validation Is Going To happen
        /// </summary>
        public enum ValidationType
        {
            /// <summary>
            /// String is fixed at 0 and the rest count up from it, so Custom is 5 and
            /// DataBaseExistence is 6. Inserting or reordering members changes the numbers of every
            /// value after it.
            /// </summary>
            String = 0,
            Number,  
            NumberIsBiggerThan,
            NumberIsLessThan,
            DatAndTime,
            Custom,
            DataBaseExistence
        }
        #endregion
    }
}
