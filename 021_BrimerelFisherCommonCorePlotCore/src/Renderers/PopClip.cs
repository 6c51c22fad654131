namespace BrimerelFisher.CommonCore.PlotCore.Renderers
{
	/// <summary>
	/// Clips the region back to the last clip batch
	/// </summary>
	public record PopClip : RenderItem
	{
	}
}
