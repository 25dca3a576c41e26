using System.Collections.ObjectModel;
using PrisaDex.TorralixGroupEditor.Network;

namespace PrisaDex.TorralixGroupEditor
{
	/// <summary>
	/// The editor window's DataContext: the lists that it shows and the multicast settings.
	/// </summary>
	public sealed class TorralixGroupManager
	{
		public ObservableCollection<GroupModel> ReceiveList { get; } = new ObservableCollection<GroupModel>();

		public ObservableCollection<GroupModel> OutputList { get; } = new ObservableCollection<GroupModel>();

		public ObservableCollection<NetworkModel> NetworkList { get; } = new ObservableCollection<NetworkModel>();

		public MulticastData MulticastData { get; } = new MulticastData();

		/// <summary>
		/// Adds a group to the list of its GroupType, and a remote source to NetworkList.
		/// </summary>
		public void AddModel(BaseModel model)
		{
			if (model is GroupModel group)
			{
				(group.GroupType == GroupType.Output ? this.OutputList : this.ReceiveList).Add(group);
			}
			else if (model is NetworkModel network)
			{
				this.NetworkList.Add(network);
			}
		}

		/// <summary>
		/// Removes the model from whichever list holds it.
		/// </summary>
		public void RemoveModel(BaseModel model)
		{
			if (model is GroupModel group)
			{
				if (!this.OutputList.Remove(group))
				{
					this.ReceiveList.Remove(group);
				}
			}
			else if (model is NetworkModel network)
			{
				this.NetworkList.Remove(network);
			}
		}

		/// <summary>
		/// Puts newModel in oldModel's place.
		/// </summary>
		public void SwapNetworkModel(NetworkModel oldModel, NetworkModel newModel)
		{
			this.NetworkList[this.NetworkList.IndexOf(oldModel)] = newModel;
		}
	}
}
