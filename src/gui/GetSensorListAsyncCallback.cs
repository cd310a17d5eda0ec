/*
 * Defines the callback signature that receives a finished SensorList.
 */
namespace MKB2.src.gui
{
	public delegate void GetSensorListAsyncCallback(SensorList allSensorList);
}
