/*
 * Abstract capsule that makes each instance's command name unique by appending a static counter:
 * two instances built with "Add" become "Add1" and "Add2". It also holds a typed Identifier. Each
 * closed generic type keeps its own counter, so different T count separately.
 */
namespace SelsaTo
{




    public abstract class AddToItemCapsule<T> : TranslationCommandCapsule
    {
        public static uint CommandNameCounter = 1;
        private T m_identifier;

        public AddToItemCapsule(string commandName) : base(commandName + CommandNameCounter++)
        { }

        public T Identifier
        {
            get { return m_identifier; }
            set { m_identifier = value; }
        }
    }



}
