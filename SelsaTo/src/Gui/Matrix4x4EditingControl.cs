/*
 * Shows one 4x4 grid for one or more matrices and lets the user edit single elements. The
 * constructor compares each element across all given matrices. Equal values are shown and marked
 * set; differing ones stay blank and unset. An edit parses the cell text, marks that element set
 * and raises Changed. SetElements then builds a result that takes set elements from the grid and
 * the rest from the matrix passed in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo.Gui
{
  public partial class Matrix4x4EditingControl : UserControl
  {

    /// <summary>
    /// Set tells whether the element has one known value; an unset element renders as an empty
    /// string.
    /// </summary>
    public class MatrixElement
    {
      public bool Set = false;
      public double Value = 0;
      public override string ToString()
      {
        if (Set)
        {
          return Value.ToString();
        }
        return "";
      }
    }

    private MatrixElement[,] m_values;

    public event EventHandler Changed;

    public Matrix4x4EditingControl(ICollection<SpaceClaim.Api.V251.Geometry.Matrix> matrices)
    {
      this.InitializeComponent();


      m_values = new MatrixElement[4, 4];

      for (int row = 0; row < 4; ++row)
      {
        for (int col = 0; col < 4; ++col)
        {
          double firstValue = 0;
          bool valuesAreEquals = true;
          bool first = true;
          // With an empty collection this loop never runs, so every element ends up set with value
          // 0.
          foreach (var matrix in matrices)
          {
            if (first)
            {
              firstValue = matrix[row, col];
              first = false;
            }
            else
            {
              if (firstValue != matrix[row, col])
              {
                valuesAreEquals = false;
                break;
              }
            }
          }
          if (valuesAreEquals)
          {
            // Stored transposed: grid row i, column j shows matrix[j, i], so for example matrix[0,
            // 3] appears in row 3, column 0.
            m_values[col, row] = new MatrixElement() { Set = true, Value = firstValue };
          }
          else
          {
            m_values[col, row] = new MatrixElement() { Set = false };
          }
        }
      }
      for (int i = 0; i < 4; ++i)
      {
        Matrix.Rows.Add(new object[] { m_values[i, 0].ToString(), m_values[i, 1].ToString(), m_values[i, 2].ToString(), m_values[i, 3].ToString() });
      }

      this.SuspendLayout();
      // Height fits exactly four rows plus 3 pixels, as the grid shows no column headers.
      this.Size = new Size(this.Matrix.Size.Width, Matrix.Rows[0].Height * 4 + 3);
      this.ResumeLayout();

      this.Matrix.CellValueChanged += Matrix_CellValueChanged;
    }

    public MatrixElement GetElementAt(int row, int column)
    {
      return m_values[row, column];
    }

    private void Matrix_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      double value;
      string valueStr = Matrix.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as string;
      bool changed = false;
      if (valueStr != null)
      {
        if (double.TryParse(valueStr, out value))
        {
          m_values[e.RowIndex, e.ColumnIndex].Value = value;
          m_values[e.RowIndex, e.ColumnIndex].Set = true;
          changed = true;
        }
      }
      // Rewriting the cell from the stored element makes text that fails to parse revert to the
      // previous value, or to blank if the element was never set.
      Matrix.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = m_values[e.RowIndex, e.ColumnIndex].ToString();
      if (changed && Changed != null)
      {
        Changed(this, EventArgs.Empty);
      }
    }
    public SpaceClaim.Api.V251.Geometry.Matrix SetElements(SpaceClaim.Api.V251.Geometry.Matrix matrix)
    {
      double[] values = new double[16];
      for (int row = 0; row < 4; ++row)
      {
        for (int col = 0; col < 4; ++col)
        {
          var element = this.GetElementAt(row, col);
          if (element.Set)
          {
            values[row * 4 + col] = element.Value;
          }
          else
          {
            // An unset m_values[row, col] came from matrix[col, row], so the fallback reads the
            // same transposed position.
            values[row * 4 + col] = matrix[col, row];
          }
        }
      }
      return ConversionUtils.ConvertMatrix(
        new agx.AffineMatrix4x4(values[0], values[1], values[2], values[3],
        values[4], values[5], values[6], values[7], values[8], values[9], values[10], values[11],
        values[12], values[13], values[14], values[15]));
    }
  }
}
