using Knight.Framework;
using Knight.Framework.UI;
using Game.Core;
using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;

using Game;

namespace Game
{
	//////////////////////////////////////////////////////////////////////
	/// @file     Script/Game/UI/PlayerNameItem.cs
	/// @brief    UI 绑定数据生成器(自动生成)
	/// @date     2021-04-21 15:46:45
	//////////////////////////////////////////////////////////////////////
	
	
	
	[UI.DataBinding]
	public class PlayerNameItem : ViewModel
	{
		public PlayerNameItem() 
		{
		
		}

		#region 数据绑定属性

		private Vector3 mPos;
		//名字
		[UI.DataBinding]
		public string Name { get; set; }
		/// <summary>
		/// Not data-bound and raises no change notice; setting it does not refresh the view.
		/// </summary>
		public Actor Player { get; set; }
		//坐标
		[UI.DataBinding]
		public Vector3 Pos
		{
			get { return mPos; }
			// Raises "Pos" on every set, even when the value is unchanged, so the label is re-laid
			// out each assignment.
			set
			{
				mPos = value;
				PropChanged("Pos");
			}
		}

		#endregion
	}
}
