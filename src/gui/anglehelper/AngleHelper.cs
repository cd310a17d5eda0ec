namespace MKB2.src.gui.anglehelper
{
	interface AngleHelper
	{
		double getGuiAdaption();

		 /// <summary>
		 /// Takes the raw angle and updates the value getGuiAdaption returns.
		 /// </summary>
		 void setAngleValueAndCalculateGuiAdaption(double angleWithoutGuiAdaption);

		 Angle Angle{ get; set;}
	}
}
