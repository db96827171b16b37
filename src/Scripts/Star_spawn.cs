/*
 * Builds a star sphere from text assets. Start loads the catalogue, converts right ascension and
 * declination to radians, and fills in Bayer names, constellation codes and star names by HIP
 * lookup; while doing so it creates one GameObject per constellation placed on a sphere scaled by
 * this object's localScale. DrawStar then instantiates a prefab for each star under its
 * constellation and hands the stored positions to DrawLine, which hangs hidden LineRenderers under
 * each constellation's Sphere child.
 */
using UnityEngine;
using System.Collections;

public class Star_spawn : MonoBehaviour {

	//時　刻＊＊＊＊＊＊＊
	//15　時 : RA(h)

	//分　＊＊＊＊＊＊＊
	//0.25　度:	RA(m)
	//15'   :
	//57.30 :

	//秒　＊＊＊＊＊＊＊
	//0.004166667度:	RA(s)
	//15''  :
	//0.2388:

	//分　＊＊＊＊＊＊＊
	//(1度=3600秒)
	//60'	: DEC(m)
	//1'	: 
	//0.01667:

	//秒　＊＊＊＊＊＊＊
	//(60'=3600秒)
	//60''  : DEC(s)
	//1''   :
	//0.01667:

	private const int RA_H = 15;
	/// <summary>
	/// These are degrees per RA minute, RA second, Dec arcminute and Dec arcsecond: 15/60, 15/3600,
	/// 1/60 and 1/3600.
	/// </summary>
	private const float RA_M = 0.25f;
	private const float RA_S = 0.004166667f;
	private	const float DEC_M = 0.01666667f;
	private const float DEC_S = 0.0002777778f;

	public TextAsset star_data;//星のデータ
	public TextAsset other_star_a;
	public TextAsset other_star_b;
	public GameObject star_prefab;//星
	public TextAsset hip_name;//ヒッパルコス番号対応表名前かも
	public TextAsset star_name;//星名表
	public TextAsset star_line;//星座の線
	public TextAsset constellation;//星座
	public TextAsset const_name;//星座名表
	public Material snow;//白線素材

	/// <summary>
	/// Every ChartPosition call rebuilds this array from the constellation and const_name assets,
	/// which are both indexed by line number, so they must list constellations in the same order.
	/// </summary>
	private Chart[] allchart;

	[System.Serializable]
	public struct Star{
		public int		hip_num;		//ヒッパルコス番号
		public string	name;			//名前
		public float	ra;				//赤経
		public float	dec;			//赤緯
		public float	mag;			//明るさ
		public string	chart;			//星座
		public string	bayer;			//バイエル名
		public Vector3	position;		//配置位置
	};

	[System.Serializable]
	public struct Chart{
		public int		chart_id;
		public string	name;
		public string	jpn_name;
		public Vector3	position;
		public GameObject chart;
		public float	scale;
	};

	// Use this for initialization
	void Start () {

		Star[] star = null;

		StarLoad (star_data, ref star);

		DrawStar (star);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void StarLoad (TextAsset file,ref Star[] star){
		string data = file.text;
		// Any line whose field count is neither 14 nor 9, including an empty one, stops the load
		// and cuts the array down to the stars read before it.
		string[] textdata = data.Split('\r','\n');
		
		star = new Star[textdata.Length];//HIP+Bayer+Chart+RA(h)+RA(m)+RA(s)+DE-+DE(o)+DE(m)+DE(s)+mag
		
		for (int i = 0;i < textdata.Length;i++) {
			string[] sdata = textdata[i].Split(',');
			int ra_h;
			float ra_m,ra_s;
			int dec_o;
			float dec_m,dec_s;
			// The 14 fields are HIP, RA h/m/s, Dec degrees, arcminutes, arcseconds and magnitude.
			// Example: RA 5 55 10.3 gives 75 + 13.75 + 0.043 = 88.79 degrees, about 1.550 radians.
			if (sdata.Length == 14){
				star[i].hip_num = int.Parse (sdata [0]);
				ra_h = (int.Parse (sdata [1]) * RA_H);
				ra_m = (int.Parse (sdata [2]) * RA_M);
				ra_s = (float.Parse (sdata [3]) * RA_S);
				star [i].ra = (ra_h + ra_m + ra_s) * Mathf.PI / 180;
				dec_o = int.Parse (sdata [4]);
				dec_m = (int.Parse (sdata [5]) * DEC_M);
				dec_s = (float.Parse (sdata [6]) * DEC_S);
				star [i].dec = (dec_o + dec_m + dec_s) * Mathf.PI / 180;
				star [i].mag = float.Parse (sdata [7]);
			}else if(sdata.Length == 9){
				star[i].hip_num = int.Parse(sdata[0]);
				ra_h = (int.Parse(sdata[1])*RA_H);
				ra_m = (int.Parse(sdata[2])*RA_M);
				ra_s = (float.Parse(sdata[3])*RA_S);
				star[i].ra = (ra_h + ra_m + ra_s) * Mathf.PI / 180;
				dec_o = int.Parse(sdata[5]);
				dec_m = (int.Parse(sdata[6])*DEC_M);
				dec_s = (float.Parse(sdata[7])*DEC_S);
				star[i].dec = (dec_o + dec_m + dec_s) * Mathf.PI / 180;
				if(int.Parse(sdata[4]) == 0){
					star[i].dec = star[i].dec * (-1);
					
				}
				star[i].mag = float.Parse(sdata[8]);
			}else{
				Debug.Log("||||||| text data error |||||");
				System.Array.Resize(ref star, i);//読めた星だけを残す
				break;
			}
		}
		ChartName (ref star);
		StarName (ref star);
	}

	void ChartName(ref Star[] star){
		string data = hip_name.text;
		// Each line holds HIP, Bayer name and constellation code, and the first matching HIP wins.
		// Splitting on \r alone leaves a leading \n on later lines, which int.Parse accepts as
		// white space.
		string[] chartplus = data.Split('\r');

		CreateChart (chartplus);

		for(int i = 0; i < star.Length;i++){
			for(int j = 0;j < chartplus.Length;j++){
				string[] chart = chartplus[j].Split(',');
				if(star[i].hip_num == int.Parse(chart[0])){
					star[i].bayer = chart[1];
					star[i].chart = chart[2];
					break;
				}
			}
		}


	}
	void StarName (ref Star[] star){
		string data = star_name.text;
		string[] starname = data.Split('\n');

		for (int i = 0;i < star.Length;i++) {
			for(int j = 0;j < starname.Length;j++){
				string[] name = starname[j].Split(',');
				// There is no break here, so when several lines share a HIP, the last one sets the
				// name.
				if(star[i].hip_num == int.Parse(name[0])){
					star[i].name = name[1];
				}
			}
		}
	}

	void CreateChart(string[] line){

		System.Collections.ArrayList name_list = new System.Collections.ArrayList ();
		GameObject chart;


		for (int i = 0; i < line.Length; i++){
			bool same = false;
			string[] chartname = line [i].Split (',');
			// A linear search over names already seen gives each constellation code in field 2
			// exactly one GameObject.
			for (int j = 0; j < name_list.Count; j++){
				if (chartname [2] == (string)name_list [j]){
					same = true;
					break;
				}
			}
			if(same == false){
				chart = new GameObject(chartname[2]);

				ChartPosition(chart);

				chart.transform.parent = this.gameObject.transform;
				name_list.Add(chartname[2]);
			}
		}
	}
	void ChartName(){
		string data = const_name.text;
		string[] nametext = data.Split ('\n');

		for (int i = 0; i < nametext.Length; i++) {
			string[] names = nametext[i].Split(',');

			// Field 1 is the name compared with the constellation object's name; field 3 is the
			// label shown on hover.
			allchart [i].name = names [1];
			allchart [i].jpn_name = names [3];
		}
	}
	void ChartPosition(GameObject star_chart)//星座の位置関係
						//*****星座の対応表(jpn_name　2字＋"座"で合ってる)*****//
	{
		string data = constellation.text;	//星座のデータ
		string[] constdata = data.Split ('\n');	//星座のデータを行単位で分ける

		allchart = new Chart[constdata.Length];	

		ChartName ();
						//*****星座の配置割り当て*****//
		for (int i = 0; i < constdata.Length; i++) {
			if(star_chart.name == allchart[i].name){
				string[] pos = constdata[i].Split(',');
				int h,o;
				float m,re,de;
				
				allchart[i].chart_id = i + 1;
				
				// The fields are 1 RA hours, 2 RA minutes, 3 hemisphere flag (0 for south), 4 Dec
				// degrees and 5 scale. Example: 5h 30m with flag 0 and 5 degrees gives re = 82.5
				// and de = -5 degrees, both in radians.
				h = int.Parse(pos[1]) * RA_H;		//時
				m = int.Parse(pos[2]) * RA_M;		//分
				re = (h + m) * Mathf.PI / 180;	//象限表示(ラジアン)
				
				o = int.Parse(pos[4]);			//度
				de = o * Mathf.PI / 180;		//象限表示(ラジアン)
				if(int.Parse(pos[3]) == 0){		//南の場合
					de = de * (-1);
				}
				allchart[i].scale = float.Parse(pos[5]);
				Vector3 posi = new Vector3();
				Vector3 gsca = this.gameObject.transform.localScale;
				// Y is the pole axis: Dec 0 and RA 0 give (sx, 0, 0). DrawStar uses the same
				// mapping for stars.
				posi.x = gsca.x * Mathf.Cos(de) * Mathf.Cos(re);//ラジアンを使用することに注意(赤道座標xyz)
				posi.y = gsca.y * Mathf.Sin(de);				//ラジアンを使用することに注意(赤道座標xyz)
				posi.z = gsca.z * Mathf.Cos(de) * Mathf.Sin(re);//ラジアンを使用することに注意(赤道座標xyz)
				allchart[i].position = posi;
				
				star_chart.transform.position = allchart[i].position;
				
				// CreatePrimitive adds a collider to this invisible sphere, which receives the
				// mouse events LineSwitch handles; DrawLine finds it by its default name Sphere.
				GameObject chart_line = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				chart_line.transform.localScale = new Vector3(800,800,800);
				chart_line.transform.position = allchart[i].position;
				chart_line.renderer.enabled = false;
				chart_line.transform.parent = star_chart.transform;
				chart_line.AddComponent<LineSwitch>();
				chart_line.GetComponent<LineSwitch>().star_name = allchart[i].jpn_name;



			}
		}


	}

	void OutLog(Star[] star){
		for (int i = 0; i < star.Length; i++) {
			if(star[i].chart == "Ori"){
				Debug.Log ("---------------");
				Debug.Log ("hip_num = "+star [i].hip_num);
				Debug.Log ("ra = "+star [i].ra);
				Debug.Log ("dec = "+star [i].dec);
				Debug.Log ("mag = "+star [i].mag);
				Debug.Log ("chart = "+star[i].chart);
			}
		}
	}

	void DrawStar(Star[] star){
		GameObject star_clone;

		Vector3 gsca = this.gameObject.transform.localScale;

		Vector3 position = new Vector3();
		for (int i = 0; i < star.Length; i++) {

			position.x = gsca.x * Mathf.Cos (star [i].dec) * Mathf.Cos (star [i].ra);
			position.y = gsca.y * Mathf.Sin (star [i].dec);
			position.z = gsca.z * Mathf.Cos (star [i].dec) * Mathf.Sin (star [i].ra);

			// Star is a struct, so this writes into the array element itself, which DrawLine later
			// reads.
			star[i].position = position; //線用の情報 

			star_clone = (GameObject)Instantiate (star_prefab, position, Quaternion.identity);//オブジェクトの生成
			// Brighter stars have lower magnitudes and so grow larger: mag 0.5 gives 19, mag 6
			// gives 8.
			float star_size = ((10 - star [i].mag) * 2);
			star_clone.transform.localScale = new Vector3 (star_size,star_size,star_size);
			if(star[i].name != null){
				star_clone.name = star[i].name;
			}else{
				star_clone.name = star[i].hip_num.ToString();
			}
			// Stars with no constellation object of that name stay under this object.
			if(GameObject.Find(star[i].chart) != null){
				star_clone.transform.parent = GameObject.Find(star[i].chart).transform;
			}else{
				star_clone.transform.parent = this.gameObject.transform;
			}
		
		}
			DrawLine (star);

	}
	/// <summary>
	/// This places stars the same way as DrawStar but only those in Ori, parented to the Ori object
	/// with no fallback; lines are still drawn for every constellation.
	/// </summary>
	void DrawOrion(Star[] star){
		GameObject star_clone;

		Vector3 gsca = this.gameObject.transform.localScale;

		Vector3 position = new Vector3();
		for (int i = 0; i < star.Length; i++) {
			if (star[i].chart == "Ori"){
			position.x = gsca.x * Mathf.Cos (star [i].dec) * Mathf.Cos (star [i].ra);
			position.y = gsca.y * Mathf.Sin (star [i].dec);
			position.z = gsca.z * Mathf.Cos (star [i].dec) * Mathf.Sin (star [i].ra);

			star[i].position = position; //線用の情報 

			star_clone = (GameObject)Instantiate (star_prefab, position, Quaternion.identity);//オブジェクトの生成

				float star_size = ((10 - star [i].mag) * 2);

				if(star[i].name != null){
					star_clone.name = star[i].name;
				}else{
					star_clone.name = star[i].hip_num.ToString();
				}

				
			star_clone.transform.localScale = new Vector3 (star_size,star_size,star_size);
				star_clone.transform.parent = GameObject.Find(star[i].chart).transform;
				}
				
			}
		
			DrawLine (star);
		
	}

	void DrawLine(Star[] star){

		string data = star_line.text;
		string[] textdata = (data + "\n,0,0").Split ('\n');//最後の星座も引くための番兵行
		string chart_plus = null;
		// drop_num is the next vertex index, num the vertex count of the current LineRenderer, and
		// drop_list the group indices that renderer consumes.
		int drop_num = 0;
		int num = 0;
		System.Collections.ArrayList list_a = new System.Collections.ArrayList ();
		System.Collections.ArrayList list_b = new System.Collections.ArrayList ();
		
		System.Collections.ArrayList drop_list = new System.Collections.ArrayList ();

			

		Vector3 temp = new Vector3 ();
			for(int i = 0; i < textdata.Length;i++){
			string[] line = textdata[i].Split(',');
				if(chart_plus == null){
					chart_plus = line[0];
				}

				if( chart_plus != line[0]){
					// Each pass draws one LineRenderer for every pair sharing the first remaining
					// start HIP, then removes those pairs, until the group is empty. Example:
					// pairs (A,B),(A,C),(D,E) give vertices A,B,A,C in one renderer, then D,E in
					// another.
					for(int j = 0;list_a.Count >= 0;j++){
						if(list_a.Count == 0){
							break;
						}
						int count = (int)list_a[0];
						GameObject lines = new GameObject("Line");
						LineRenderer line_j = lines.AddComponent<LineRenderer>();
						line_j.useWorldSpace = false;
						// The line starts hidden; the LineSwitch on its Sphere parent shows it
						// while the mouse hovers.
						line_j.renderer.enabled = false;
						line_j.SetWidth(5,5);
						line_j.renderer.material = snow;
						lines.transform.parent = GameObject.Find (chart_plus+"/Sphere").transform;
						for(int a = 0;a < list_a.Count;a++){
							if(count == (int)list_a[a]){
								num = num + 2;//線を引く数


							}
						}

						line_j.SetVertexCount(num);//線を引く数


						for(int a = 0;a < list_a.Count;a++){
							if(count == (int)list_a[a]){//同じだったら

								drop_list.Add(a);
									
								// Index 0 always matches because count came from it, so temp holds
								// the start star's position for this pass's later pairs.
								if(a == 0){
									for(int c = 0;c < star.Length;c++){
										if(star[c].hip_num == count){
											temp = star[c].position;
											line_j.SetPosition(drop_num,temp);
											drop_num++;
											break;
										}
									}
								}else{
									line_j.SetPosition(drop_num,temp);
									drop_num = drop_num + 1;
								}

							int count_b = (int)list_b[a];//int型じゃないとだめ
								
							for(int k = 0;k < star.Length;k++){
									if(star[k].hip_num == count_b){
										
										line_j.SetPosition(drop_num,star[k].position);
										drop_num++;
										break;
									}
								}
							}
							
						}


						drop_num = 0;

						//削除リスト
						for(int d = 0;d < drop_list.Count;d++){
							// drop_list is ascending, so each earlier removal shifts the later
							// indices down by one, which subtracting d corrects.
							list_a.RemoveAt((int)drop_list[d] - d);
							list_b.RemoveAt((int)drop_list[d] - d);
						}
						num = 0;
						drop_list.Clear();
					}

					//aの保持
					chart_plus = line[0];

					list_a.Clear ();
					list_b.Clear ();

				}
				
				// Fields 1 and 2 are the HIP numbers of the line's two end stars.
				list_a.Add (int.Parse (line [1]));
				list_b.Add (int.Parse (line [2]));
			}		
			
			
	}


}
