using System;
using System.Text;
using TapjoyUnity;

namespace Britevex
{
	public class PlacementData
	{
		/// <summary>
		/// 広告タイプ
		/// </summary>
		public PlacementType Type;

		/// <summary>
		/// プレイスメント名
		/// </summary>
		public string Name;

		/// <summary>
		/// TapjoyUnity.TJPlacement
		/// Tapjoy用プレイスメント
		/// </summary>
		public TJPlacement TapjoyPlacement;

		/// <summary>
		/// Tapjoyの RequestContentリクエストを実行済みかどうか。実行済みであればtrue
		/// Tapjoyは、対象プレイスメントの次画面ですぐ Requestを叩くのではなく、
		/// 先に Requestを叩いてから、次画面に遷移する必要がある。
		/// （詳細は、公式マニュアル「Requesting Content」記載の手順参照）
		/// </summary>
		public bool IsTapjoyRequestSent;

		/// <summary>
		/// UnityAdsの IntergrationId
		/// </summary>
		public string UnityAdsIntergationId;

		/// <summary>
		/// AdMob用の広告ユニットID
		/// </summary>
		public string AdmobAdUnitId;

		/// <summary>
		/// AdMobでの広告読み込みリクエストの結果
		/// </summary>
		public bool? AdmobRequestResult;

		/// <summary>
		/// AdColony用のZoneId（Android用）
		/// </summary>
		public string AdColonyZoneId_Android;

		/// <summary>
		/// AdColony用のZoneId（iOS用）
		/// </summary>
		public string AdColonyZoneId_iOS;

		/// <summary>
		/// どの広告がロードされて、表示されたかのログ。lifeline確認用
		/// </summary>
		public StringBuilder Log;

		/// <summary>
		/// (lifeline確認用)
		/// プレイスメント別o消化が完了したかどうか。
		/// （Win、Loseフラグの管理が若干複雑になっていたため、別フラグを導入）
		/// </summary>
		public bool? IsFinished;

		public string AdColonyZoneId
		{
			get
			{
				if (G.IsAndroid)
				{
					return AdColonyZoneId_Android;
				}
				else if (G.IsIOS)
				{
					return AdColonyZoneId_iOS;
				}

				return string.Empty;
			}
		}
	}
}
