/*
 * Parses CSV text into a CsvObjectArray. After blank lines are dropped, the attribute line gives
 * the column names and locates the key column and the optional range key column. The schema line
 * gives per-column flags, and every line from dataLine onward becomes one row. Each row is stored
 * under its key cell, plus its range-key cell when a range key column was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Common;

namespace Table
{
	public class CsvReader
	{
		public CsvReader(){
			
		}
		
		public static CsvObjectArray Read(string csvString, string keyAttribute, string rangeKeyAttribute, int attributeLine, int schemaLine, int dataLine){
			
			CsvObjectArray objArray = new CsvObjectArray();
			
			// Splitting on both CR and LF with empty entries removed means CRLF endings and blank
			// lines add no lines. So attributeLine, schemaLine and dataLine count only non-empty
			// lines.
			string[] lines = csvString.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			string[] attributes = new string[0];
			string[] schemas = new string[0];
			int keyPos = -1;
			int rangeKeyPos = -1;
			for(int lineNo = 0; lineNo<lines.Length; lineNo++){
				string line = lines[lineNo];
				
				if (lineNo == attributeLine){
					// Header quotes are stripped before a plain comma split, so column names
					// cannot contain commas.
					string header = line.Replace("\"", string.Empty);
					attributes = header.Split(",".ToCharArray());
					for (int i=0; i<attributes.Length; i++) {
						if (attributes[i]==keyAttribute) {
							keyPos = i;
						}
						if (rangeKeyAttribute!=null && rangeKeyAttribute.Length > 0 && attributes[i]==rangeKeyAttribute) {
							rangeKeyPos = i;
						}
					}
					if (keyPos==-1) {
						Common.Debug.LogError("Invalid key attribute [" + keyAttribute + "]");
					}
				}

				if (lineNo == schemaLine){
					string header = line.Replace("\"", string.Empty);
					schemas = header.Split(",".ToCharArray());
				}

				if (lineNo >= dataLine) {
											
					string[] values = ReadValues(line);
					bool hasValue = false;
					
					CsvObject csvObj = new CsvObject();
					
					for (int i=0; i<attributes.Length; i++) {
						// An empty schema cell leaves the column out of the row. Schema tokens are
						// split on '|' and space. IG also keeps the column out even when its cell
						// is present, and AI replaces the cell with the current line index.
						if (schemas[i].Length > 0) {
							bool islocalize = false;
							bool autoinc = false;
							
							string[] useSchemas = schemas[i].Split("| ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
							
							foreach(string s in useSchemas)
							{
								if (s == "IG"){
									islocalize = true;
								} else if (s == "AI"){
									autoinc = true;
								}
							}
						
							if (values.Length > i){
								if (autoinc){
									values[i] = lineNo.ToString();
								}
								if (schemas.Length > i && !islocalize) {
									csvObj.AddValue(attributes[i], values[i]);
									hasValue = true;
								}
							}
						}
					}
					
					// Rows with no stored column are skipped. Without a range key column the row
					// goes under RangeKeyDummyStr.
					if (rangeKeyPos == -1) {
						if (hasValue && values.Length > keyPos){
							objArray.AddObject(values[keyPos], csvObj);
						}
					} else {
						if (hasValue && values.Length > keyPos && values.Length > rangeKeyPos){
							objArray.AddObject(values[keyPos], values[rangeKeyPos], csvObj);
						}
					}
				}
			}
			return objArray;
		}
		
		/// <summary>
		/// Splits one line on commas outside double quotes, then trims quote characters from both
		/// ends of each field. For example, a,"b,c",d gives a, b,c and d, because the opening quote
		/// sets inQuotation before the middle comma is reached.
		/// </summary>
		protected static string[] ReadValues(string line){
			int startpoint = 0;
			bool inQuotation = false;
			
			List<string> valList = new List<string>();
			
			for(int i=0; i<line.Length; i++){
				if (line[i] == ',' && !inQuotation) {
					string val = line.Substring(startpoint, i-startpoint);
					val = val.Trim("\"".ToCharArray());
					valList.Add(val);
					startpoint = i+1;
				}
				if (line[i] == '\"') {
					inQuotation = !inQuotation;
				}
			}
			string lastVal = line.Substring(startpoint);
			lastVal = lastVal.Trim("\"".ToCharArray());
			valList.Add(lastVal);
			return valList.ToArray();
		}
	}
}
