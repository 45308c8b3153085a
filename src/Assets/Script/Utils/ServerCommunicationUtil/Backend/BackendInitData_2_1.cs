/*
 * Passes the incoming dictionary to the base constructor together with one static
 * BackendInitDataSet_2_1, which every instance shares.
 */
using System.Collections.Generic;

public class BackendInitData_2_1 : BackendInitData {
	
	public static readonly BackendInitDataSet DataSet = new BackendInitDataSet_2_1();
	
	public BackendInitData_2_1(IDictionary<object,object> data) : base(data, DataSet) { }
}
