/*
 * Command capsule whose label and hint are supplied as delegates so their text can be regenerated
 * when the UI culture changes, and whose visibility can be decided by a delegate on each update.
 * Every constructor overload forwards to the seven-argument one. That constructor evaluates label
 * and hint once for the base capsule, looks up a help id when a help file is given, stores the
 * delegates and subscribes to Options.CultureChanged. The delegates are evaluated again in
 * OnInitialize and on each culture change to reset the command's text and hint, and in OnUpdate to
 * set its visibility.
 */
using System;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using Color = System.Drawing.Color;
using Image = System.Drawing.Image;


namespace SelsaTo
{
    public class TranslationCommandCapsule : CommandCapsule
    {
        private readonly Func<string> m_labelFunc;
        private readonly Func<string> m_hintFunc;
        private readonly Func<bool> m_visibilityFunc;

        #region Constructors
        /// <summary>
        /// The (Image)null cast selects the image overloads; a bare null would also match the
        /// Func&lt;string&gt; and Func&lt;bool&gt; parameters and make the call ambiguous.
        /// </summary>
        public TranslationCommandCapsule(string commandName)
            : this(commandName, null, (Image)null)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label)
            : this(commandName, label, (Image)null)
        { }

        public TranslationCommandCapsule(string commandName,
            Func<string> label, Func<string> hint)
            : this(commandName, label, hint, "")
        { }

        public TranslationCommandCapsule(string commandName,
            Func<string> label, Func<string> hint, string helpFile)
            : this(commandName, label, hint, helpFile, "")
        { }

        /// <summary>
        /// Overloads without an image pass null for it. Those without a visibility delegate leave
        /// it null, so OnUpdate never touches IsVisible.
        /// </summary>
        public TranslationCommandCapsule(string commandName,
            Func<string> label, Func<string> hint, string helpFile, string helpTopic)
            : this(commandName, label, null, hint, helpFile, helpTopic)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label, Image image)
            : this(commandName, label, image, null, "", "", null)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label, Image image, Func<string> hint)
            : this(commandName, label, image, hint, "")
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label, Image image,
            Func<string> hint, string helpFile)
            : this(commandName, label, image, hint, helpFile, "")
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label, Image image,
            Func<string> hint, string helpFile, string helpTopic)
            : this(commandName, label, image, hint, helpFile, helpTopic, null)
        { }

        public TranslationCommandCapsule(string commandName, Func<bool> visibility)
            : this(commandName, null, (Image)null, visibility)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label, Func<bool> visibility)
            : this(commandName, label, (Image)null, visibility)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label,
         Func<string> hint, Func<bool> visibility)
            : this(commandName, label, hint, "", visibility)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label,
            Func<string> hint, string helpFile, Func<bool> visibility)
            : this(commandName, label, hint, helpFile, "", visibility)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label,
            Func<string> hint, string helpFile, string helpTopic, Func<bool> visibility)
            : this(commandName, label, null, hint, helpFile, helpTopic, visibility)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label,
            Image image, Func<bool> visibility)
            : this(commandName, label, image, null, "", visibility)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label,
            Image image, Func<string> hint, Func<bool> visibility)
            : this(commandName, label, image, hint, "", visibility)
        { }

        public TranslationCommandCapsule(string commandName, Func<string> label,
            Image image, Func<string> hint, string helpFile, Func<bool> visibility)
            : this(commandName, label, image, hint, helpFile, "", visibility)
        { }

        /// <summary>
        /// label and hint are each called once here, with "" when absent, to give the base capsule
        /// its initial text and hint.
        /// </summary>
        public TranslationCommandCapsule(string commandName, Func<string> label,
            Image image, Func<string> hint, string helpFile, string helpTopic, Func<bool> visibility)
            : base(commandName, label != null ? label() : "", image, hint != null ? hint() : "")
        {
            // An empty helpFile skips the lookup, and m_helpId keeps its "" initializer, which
            // runs before any constructor body.
            if (helpFile != "")
                m_helpId = HelpUtils.GetHelpId(helpFile, helpTopic);
            m_labelFunc = label;
            m_hintFunc = hint;
            m_visibilityFunc = visibility;

            // Subscribes to a static culture event, so the handler can fire before OnInitialize,
            // while Command is still null.
            Options.CultureChanged += new EventHandler<EventArgs>(Options_CultureChanged);
        }


        #endregion Constructors 

        private string m_helpId = "";

        #region Methods (5) 

        private void UpdateLanguage()
        {
            // Command is null until the capsule is initialized. Each delegate present overwrites
            // the text or hint; an absent one leaves it as it was.
            if (Command != null)
            {
                if (m_labelFunc != null)
                    Command.Text = m_labelFunc();
                if (m_hintFunc != null)
                    Command.Hint = m_hintFunc();
            }
        }
        void Options_CultureChanged(object sender, EventArgs e)
        {
            UpdateLanguage();
        }

        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            // The base update runs first so the visibility delegate has the final say.
            base.OnUpdate(command);
            if (m_visibilityFunc != null) command.IsVisible = m_visibilityFunc();
        }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);
            // Re-evaluates label and hint once Command exists, picking up the culture current at
            // that moment.
            UpdateLanguage();
        }

        public void ExternalUpdate()
        {
            // Runs on demand the same update the framework's update cycle runs; a capsule not yet
            // initialized is skipped.
            if (Command != null)
            {
                OnUpdate(Command);
            }
        }


        // Public Properties (2) 


        public bool IsEnabled
        {
            // Both properties report false until the Command exists.
            get { return Command != null && Command.IsEnabled; }
        }

        public bool IsVisible
        {
            get { return Command != null && Command.IsVisible; }
        }


        #endregion Methods 
    }
}
