/*
 * CSV tile text; Tiles converts between that text and an int grid indexed [column, row]. The
 * setter writes a newline first and another after each row, with a comma after every cell except
 * the grid's last.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Scorpion.XML
{
	public class LayerData : BaseXML
	{
		#region Constructors
		public LayerData()
		{
			encoding = "csv";
		}

		public LayerData(int[,] tiles)
		{
			encoding = "csv";
			Tiles = tiles;
		}
		#endregion
		#region Attributes (XML)
		[XmlAttribute] public string encoding { get; set; }
		#endregion
		#region Text (XML)
		[XmlText] public string text { get; set; }
		#endregion
		#region Elements
		[XmlIgnore]
		public int[,] Tiles
		{
			get
			{
				var rows = text.Trim().Split(new[] {"\r\n", "\r", "\n"}, StringSplitOptions.None);
				var rowsCount = rows.Length;
				// Every row except the last ends in a comma, so one is subtracted. Example: a 2 by
				// 2 grid is written as newline, "1,2,", newline, "3,4", newline; after Trim the
				// first row splits into three parts, which gives 2 columns.
				var colsCount = rows[0].Split(',').Length - 1;

				var result = new int[colsCount, rowsCount];
				for (var row = 0; row < rowsCount; row++)
				{
					var cells = rows[row].Split(',');
					for (var column = 0; column < colsCount; column++) result[column, row] = cells[column].ToInt();
				}

				return result;
			}
			set
			{
				var result = new StringBuilder();
				result.Append(Environment.NewLine);

				var width = value.GetLength(0);
				var height = value.GetLength(1);

				for (var y = 0; y < height; y++)
				{
					for (var x = 0; x < width; x++)
					{
						result.Append(value[x,y]);
						if(x < width - 1 || y < height - 1)
							result.Append(",");
					}

					result.Append(Environment.NewLine);
				}
				
				text = result.ToString();
				
			}
		}


		#endregion
	}
}
