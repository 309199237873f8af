/*
 * An ElementsBase that adds a list of ElementsAnswer children and can also be built from a single
 * answer.
 */
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class Elements : ElementsBase
    {
        public List<ElementsAnswer> answer { get; set; }

        public Elements() { }

        /// <summary>
        /// Copies the shared base fields from the answer, so answer stays null; a null
        /// elementsAnswer throws NullReferenceException.
        /// </summary>
        public Elements(ElementsAnswer elementsAnswer) {
            this.command = elementsAnswer.command;
            this.type = elementsAnswer.type;
            this.display = elementsAnswer.display;
            this.command = elementsAnswer.command;
            this.href = elementsAnswer.href;
            this.format = elementsAnswer.format;
            this.items = elementsAnswer.items;
        }
    }
}
