/*
 * Adds nothing to ElementsBase; the Elements constructor copies one into an Elements.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class ElementsAnswer : ElementsBase
    { 
    }
}
