/*
 * Edits a 3x3 matrix that may stand for several matrices at once. Each cell shows the value all
 * the input matrices share, or stays blank where they differ. Edits are parsed and stored in
 * MatrixElement records, and Changed is raised whenever a stored value really changes. SetElements
 * then merges these records into a caller's matrix: set cells replace its values, and blank cells
 * keep them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelsaTo.Gui
{
    public partial class Matrix3x3EditingControl : UserControl
    {
        public class MatrixElement
        {
            /// <summary>
            /// IsSet false means the cell is blank because the inputs disagreed there. In that case
            /// Value means nothing.
            /// </summary>
            public bool IsSet;
            public double Value;
            public bool IsUpdated { get; set; }
            public void Set(double value)
            {
                // IsSet becomes true even when the value is unchanged. IsUpdated is set only when
                // the value really differs or the cell was blank.
                if (Value != value || !IsSet)
                {
                    this.Value = value;
                    IsUpdated = true;
                }
                IsSet = true;
            }

            public override string ToString()
            {
                if (IsSet)
                    return Value.ToString();

                return "";
            }

        }

        /// <summary>
        /// Stored row-major: cell (row, column) is at index row * 3 + column. For example, row 2,
        /// column 1 is index 7.
        /// </summary>
        MatrixElement[] m_values;

        /// <summary>
        /// Indices of the cells that currently have an open editor. BeginEdit adds an index and
        /// EndEdit removes it.
        /// </summary>
        List<int> m_indicesBeingEditted;

        public event EventHandler Changed;

        public Matrix3x3EditingControl(ICollection<double[]> matrices)
        {
            InitializeComponent();
            m_indicesBeingEditted = new List<int>();

            m_values = new MatrixElement[9];

            //Correctly for multiple
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    double value = 0;

                    bool isSet = true;
                    bool first = true;

                    // Each input must hold at least 9 values, in row-major order. For example, if
                    // two matrices have 2 and 3 at index 4, that cell becomes unset and shows
                    // blank. With an empty collection every cell is set to 0.
                    foreach (double[] m in matrices)
                    {
                        if (first)
                        {
                            value = m[i * 3 + j];
                            first = false;
                        }
                        else
                        {
                            if(value != m[i*3+j])
                            {
                                isSet = false;
                                break;
                            }
                        }
                    }
  
                    if (isSet)
                    {
                        // Elements built here have IsUpdated false, so SetElements reports no
                        // change until the user edits a cell.
                        m_values[i * 3 + j] = new MatrixElement() { IsSet = true, Value = value };

                    }
                    else
                    {
                        m_values[i * 3 + j] = new MatrixElement() { IsSet = false };
                    }
                }
            }


            for (int i = 0; i < 3; i++)
            {
                Matrix.Rows.Add(m_values[i * 3].ToString(), m_values[i * 3 + 1].ToString(), m_values[i * 3 + 2].ToString());
            }

            this.SuspendLayout();
            // Height is three row heights plus 3 pixels for the border, and width follows the
            // grid.
            Size = new System.Drawing.Size(Matrix.Size.Width, (Matrix.Rows[0].Height * 3) + 3); //plus three for the border

            this.ResumeLayout();
            Matrix.CellValueChanged += Matrix_CellValueChanged;
            Matrix.CellBeginEdit += Matrix_CellBeginEdit;
            Matrix.CellEndEdit += Matrix_CellEndEdit;
            Matrix.Leave += Matrix_Leave;
        }


        /// <summary>
        /// Commits typed text when focus leaves the grid while an edit may still be open. The
        /// editor's text is parsed once and applied to every index still marked as being edited.
        /// Text that does not parse is ignored.
        /// </summary>
        private void Matrix_Leave(object sender, EventArgs e)
        {
            bool isChanged = false;
            foreach (var i in m_indicesBeingEditted)
            {
                double newValue;
                if (Matrix.EditingControl != null && double.TryParse(Matrix.EditingControl.Text, out newValue) )
                {
                    if (newValue != m_values[i].Value || !m_values[i].IsSet)
                        isChanged = true;
                    m_values[i].Set(newValue);
                }
            }

            if (isChanged && Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        private void Matrix_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            m_indicesBeingEditted.Remove(e.RowIndex * 3 + e.ColumnIndex);
        }

        private void Matrix_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            m_indicesBeingEditted.Add(e.RowIndex * 3 + e.ColumnIndex);
        }

        public MatrixElement GetElementAt(int row, int column)
        {
            return m_values[row * 3 + column];
        }

        /// <summary>
        /// Accepts a cell only when it parses as a double and differs from the stored value, or
        /// when the cell was blank. The cell is then rewritten from the stored element, so invalid
        /// text such as "abc" is replaced with the earlier number or a blank.
        /// </summary>
        private void Matrix_CellValueChanged(Object sender, DataGridViewCellEventArgs e)
        {
            double newValue;

            var val = Matrix.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as string;
            bool isChanged = false;
            if(val!= null && double.TryParse(val, out newValue) && (newValue != m_values[e.RowIndex * 3 + e.ColumnIndex].Value || !m_values[e.RowIndex * 3 + e.ColumnIndex].IsSet))
            {
                m_values[e.RowIndex * 3 + e.ColumnIndex].Set(newValue);
                isChanged = true;
            }
            
            Matrix.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = m_values[e.RowIndex * 3 + e.ColumnIndex].ToString();

            if (isChanged && Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Sets the elements.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <param name="isChanged">if set to <c>true</c> [is changed].</param>
        /// <returns> A row wise array of the matrix with changed from IsSet</returns>
        public double[] SetElements(double[] matrix, out bool isChanged)
        {
            var ret = new double[9];

            isChanged = false;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    MatrixElement element = GetElementAt(i, j); 
                    if(element.IsUpdated)
                    {
                        isChanged = true;
                    }
                    // Set cells take the control's value and blank cells keep the caller's value.
                    // For example, if (0,1) was blank because the inputs differed, each matrix
                    // keeps its own (0,1).
                    if (element.IsSet)
                    {
                        ret[i * 3 + j] = element.Value;
                    }
                    else
                    {
                        ret[i * 3 + j] = matrix[i * 3 + j];
                    }
                }
            }


            return ret;
        }
    }
}
