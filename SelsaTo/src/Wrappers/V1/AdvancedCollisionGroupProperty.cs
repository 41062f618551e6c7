/*
 * Base class for read-only property rows that show collision-group data. The constructor evaluates
 * the label factories once for the base display. It keeps them so the category and name are
 * re-read whenever the culture changes. GetValue only reaches the subclass hook GetValueInternal
 * when the object exists and its document has a simulation controller. formatGroupstoString turns
 * group wrappers into the displayed text.
 */
using SpaceClaim.Api.V251;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelsaTo.Properties;

namespace SelsaTo.Wrappers.V1
{
    public abstract class AdvancedCollisionGroupProperty : AdvancedPropertyDisplay
    {
        private Func<string> m_categoryFunc;
        private Func<string> m_nameFunc;

        public AdvancedCollisionGroupProperty(Func<string> category, Func<string> name)
            : base(category != null ? category() : "", name != null ? name() : "")
        {
            m_categoryFunc = category;
            m_nameFunc = name;
            Options.CultureChanged += Options_CultureChanged;
        }

        public virtual string GetValueInternal(IDocObject obj)
        {
            return null;
        }
        public override string GetValue(IDocObject obj)
        {
            // Without a simulation controller there is no collision data to show, so the row stays
            // empty.
            if (obj == null || StructureUtils.TryGetSimulationController(obj.Document) == null)
            {
                return null;
            }

            return GetValueInternal(obj);
        }

        public override bool SetValue(IDocObject obj, string value)
        {
            return true;
        }

        public override Control GetEditorControl(IPropertyEditorContext context)
        {
            return null;
        }

        private void UpdateLanguage()
        {
            if (m_categoryFunc != null) Category = m_categoryFunc();
            if (m_nameFunc != null) Name = m_nameFunc();
        }

        private void Options_CultureChanged(object sender, EventArgs e)
        {

            UpdateLanguage();
        }

        /// <summary>
        /// Null entries are skipped without adding a separator, so [A, null, B] gives "A,\nB" and
        /// an empty collection gives an empty string.
        /// </summary>
        public String formatGroupstoString(ICollection<GroupWrapper> groups)
        {
            string text = "";
            var isFirst = true;
            foreach (var geometryGroup in groups)
            {
                if (geometryGroup != null)
                {
                    if (!isFirst)
                    {
                        text += ",\n";
                    }

                    text += geometryGroup.Name;
                    isFirst = false;
                }
            }
            return text;
        }
    }
}
