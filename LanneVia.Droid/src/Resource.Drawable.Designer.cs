#pragma warning disable 1591

namespace LanneVia.Droid {
    public partial class Resource {
        public partial class Drawable {
            
            public const int abc_ab_share_pack_mtrl_alpha = 2131165190;
            
            public const int abc_action_bar_item_background_material = 2131165191;
            
            public const int abc_btn_borderless_material = 2131165192;
            
            public const int abc_btn_check_material = 2131165193;
            
            public const int abc_btn_check_material_anim = 2131165194;
            
            public const int abc_btn_check_to_on_mtrl_000 = 2131165195;
            
            public const int abc_btn_check_to_on_mtrl_015 = 2131165196;
            
            public const int abc_btn_colored_material = 2131165197;
            
            public const int abc_btn_default_mtrl_shape = 2131165198;
            
            public const int abc_btn_radio_material = 2131165199;
            
            public const int abc_btn_radio_material_anim = 2131165200;
            
            public const int abc_btn_radio_to_on_mtrl_000 = 2131165201;
            
            public const int abc_btn_radio_to_on_mtrl_015 = 2131165202;
            
            public const int abc_btn_switch_to_on_mtrl_00001 = 2131165203;
            
            public const int abc_btn_switch_to_on_mtrl_00012 = 2131165204;
            
            public const int abc_cab_background_internal_bg = 2131165205;
            
            public const int abc_cab_background_top_material = 2131165206;
            
            public const int abc_cab_background_top_mtrl_alpha = 2131165207;
            
            public const int abc_control_background_material = 2131165208;
            
            public const int abc_dialog_material_background = 2131165209;
            
            public const int abc_edit_text_material = 2131165210;
            
            public const int abc_ic_ab_back_material = 2131165211;
            
            public const int abc_ic_arrow_drop_right_black_24dp = 2131165212;
            
            public const int abc_ic_clear_material = 2131165213;
            
            public const int abc_ic_commit_search_api_mtrl_alpha = 2131165214;
            
            public const int abc_ic_go_search_api_material = 2131165215;
            
            public const int abc_ic_menu_copy_mtrl_am_alpha = 2131165216;
            
            public const int abc_ic_menu_cut_mtrl_alpha = 2131165217;
            
            public const int abc_ic_menu_overflow_material = 2131165218;
            
            public const int abc_ic_menu_paste_mtrl_am_alpha = 2131165219;
            
            public const int abc_ic_menu_selectall_mtrl_alpha = 2131165220;
            
            public const int abc_ic_menu_share_mtrl_alpha = 2131165221;
            
            public const int abc_ic_search_api_material = 2131165222;
            
            public const int abc_ic_star_black_16dp = 2131165223;
            
            public const int abc_ic_star_black_36dp = 2131165224;
            
            public const int abc_ic_star_black_48dp = 2131165225;
            
            public const int abc_ic_star_half_black_16dp = 2131165226;
            
            public const int abc_ic_star_half_black_36dp = 2131165227;
            
            public const int abc_ic_star_half_black_48dp = 2131165228;
            
            public const int abc_ic_voice_search_api_material = 2131165229;
            
            public const int abc_item_background_holo_dark = 2131165230;
            
            public const int abc_item_background_holo_light = 2131165231;
            
            public const int abc_list_divider_material = 2131165232;
            
            public const int abc_list_divider_mtrl_alpha = 2131165233;
            
            public const int abc_list_focused_holo = 2131165234;
            
            public const int abc_list_longpressed_holo = 2131165235;
            
            public const int abc_list_pressed_holo_dark = 2131165236;
            
            public const int abc_list_pressed_holo_light = 2131165237;
            
            public const int abc_list_selector_background_transition_holo_dark = 2131165238;
            
            public const int abc_list_selector_background_transition_holo_light = 2131165239;
            
            public const int abc_list_selector_disabled_holo_dark = 2131165240;
            
            public const int abc_list_selector_disabled_holo_light = 2131165241;
            
            public const int abc_list_selector_holo_dark = 2131165242;
            
            public const int abc_list_selector_holo_light = 2131165243;
            
            public const int abc_menu_hardkey_panel_mtrl_mult = 2131165244;
            
            public const int abc_popup_background_mtrl_mult = 2131165245;
            
            public const int abc_ratingbar_indicator_material = 2131165246;
            
            public const int abc_ratingbar_material = 2131165247;
            
            public const int abc_ratingbar_small_material = 2131165248;
            
            public const int abc_scrubber_control_off_mtrl_alpha = 2131165249;
            
            public const int abc_scrubber_control_to_pressed_mtrl_000 = 2131165250;
            
            public const int abc_scrubber_control_to_pressed_mtrl_005 = 2131165251;
            
            public const int abc_scrubber_primary_mtrl_alpha = 2131165252;
            
            public const int abc_scrubber_track_mtrl_alpha = 2131165253;
            
            public const int abc_seekbar_thumb_material = 2131165254;
            
            public const int abc_seekbar_tick_mark_material = 2131165255;
            
            public const int abc_seekbar_track_material = 2131165256;
            
            public const int abc_spinner_mtrl_am_alpha = 2131165257;
            
            public const int abc_spinner_textfield_background_material = 2131165258;
            
            public const int abc_switch_thumb_material = 2131165259;
            
            public const int abc_switch_track_mtrl_alpha = 2131165260;
            
            public const int abc_tab_indicator_material = 2131165261;
            
            public const int abc_tab_indicator_mtrl_alpha = 2131165262;
            
            public const int abc_textfield_activated_mtrl_alpha = 2131165270;
            
            public const int abc_textfield_default_mtrl_alpha = 2131165271;
            
            public const int abc_textfield_search_activated_mtrl_alpha = 2131165272;
            
            public const int abc_textfield_search_default_mtrl_alpha = 2131165273;
            
            public const int abc_textfield_search_material = 2131165274;
            
            public const int abc_text_cursor_material = 2131165263;
            
            public const int abc_text_select_handle_left_mtrl_dark = 2131165264;
            
            public const int abc_text_select_handle_left_mtrl_light = 2131165265;
            
            public const int abc_text_select_handle_middle_mtrl_dark = 2131165266;
            
            public const int abc_text_select_handle_middle_mtrl_light = 2131165267;
            
            public const int abc_text_select_handle_right_mtrl_dark = 2131165268;
            
            public const int abc_text_select_handle_right_mtrl_light = 2131165269;
            
            public const int abc_vector_test = 2131165275;
            
            public const int avd_hide_password = 2131165276;
            
            public const int avd_show_password = 2131165277;
            
            public const int bellicon = 2131165278;
            
            public const int bellicon1 = 2131165279;
            
            public const int bellicon10 = 2131165280;
            
            public const int bellicon2 = 2131165281;
            
            public const int bellicon3 = 2131165282;
            
            public const int bellicon4 = 2131165283;
            
            public const int bellicon5 = 2131165284;
            
            public const int bellicon6 = 2131165285;
            
            public const int bellicon7 = 2131165286;
            
            public const int bellicon8 = 2131165287;
            
            public const int bellicon9 = 2131165288;
            
            public const int btncomment = 2131165297;
            
            public const int btncomment1 = 2131165298;
            
            public const int btncomment10 = 2131165299;
            
            public const int btncomment2 = 2131165300;
            
            public const int btncomment3 = 2131165301;
            
            public const int btncomment4 = 2131165302;
            
            public const int btncomment5 = 2131165303;
            
            public const int btncomment6 = 2131165304;
            
            public const int btncomment7 = 2131165305;
            
            public const int btncomment8 = 2131165306;
            
            public const int btncomment9 = 2131165307;
            
            public const int btnhideinfotext = 2131165308;
            
            public const int btnloginanonymous = 2131165309;
            
            public const int btnloginanonymousactive = 2131165310;
            
            public const int btnloginfacebook = 2131165311;
            
            public const int btnloginfacebookactive = 2131165312;
            
            public const int btnshare = 2131165313;
            
            public const int btnshowinfotext = 2131165314;
            
            public const int btnskip = 2131165315;
            
            public const int btn_checkbox_checked_mtrl = 2131165289;
            
            public const int btn_checkbox_checked_to_unchecked_mtrl_animation = 2131165290;
            
            public const int btn_checkbox_unchecked_mtrl = 2131165291;
            
            public const int btn_checkbox_unchecked_to_checked_mtrl_animation = 2131165292;
            
            public const int btn_radio_off_mtrl = 2131165293;
            
            public const int btn_radio_off_to_on_mtrl_animation = 2131165294;
            
            public const int btn_radio_on_mtrl = 2131165295;
            
            public const int btn_radio_on_to_off_mtrl_animation = 2131165296;
            
            public const int carousel1of5 = 2131165316;
            
            public const int carousel1of5_obdanor = 2131165317;
            
            public const int carousel2of5 = 2131165318;
            
            public const int carousel2of5_obdanor = 2131165319;
            
            public const int carousel3of5 = 2131165320;
            
            public const int carousel3of5_obdanor = 2131165321;
            
            public const int carousel4of5 = 2131165322;
            
            public const int carousel4of5_obdanor = 2131165323;
            
            public const int carousel5of5 = 2131165324;
            
            public const int carousel5of5_obdanor = 2131165325;
            
            public const int checkmark = 2131165326;
            
            public const int checkmarkanimated = 2131165327;
            
            public const int checkmarktransparent = 2131165328;
            
            public const int common_full_open_on_phone = 2131165329;
            
            public const int common_google_signin_btn_icon_dark = 2131165330;
            
            public const int common_google_signin_btn_icon_dark_focused = 2131165331;
            
            public const int common_google_signin_btn_icon_dark_normal = 2131165332;
            
            public const int common_google_signin_btn_icon_dark_normal_background = 2131165333;
            
            public const int common_google_signin_btn_icon_disabled = 2131165334;
            
            public const int common_google_signin_btn_icon_light = 2131165335;
            
            public const int common_google_signin_btn_icon_light_focused = 2131165336;
            
            public const int common_google_signin_btn_icon_light_normal = 2131165337;
            
            public const int common_google_signin_btn_icon_light_normal_background = 2131165338;
            
            public const int common_google_signin_btn_text_dark = 2131165339;
            
            public const int common_google_signin_btn_text_dark_focused = 2131165340;
            
            public const int common_google_signin_btn_text_dark_normal = 2131165341;
            
            public const int common_google_signin_btn_text_dark_normal_background = 2131165342;
            
            public const int common_google_signin_btn_text_disabled = 2131165343;
            
            public const int common_google_signin_btn_text_light = 2131165344;
            
            public const int common_google_signin_btn_text_light_focused = 2131165345;
            
            public const int common_google_signin_btn_text_light_normal = 2131165346;
            
            public const int common_google_signin_btn_text_light_normal_background = 2131165347;
            
            public const int design_bottom_navigation_item_background = 2131165348;
            
            public const int design_fab_background = 2131165349;
            
            public const int design_ic_visibility = 2131165350;
            
            public const int design_ic_visibility_off = 2131165351;
            
            public const int design_password_eye = 2131165352;
            
            public const int design_snackbar_background = 2131165353;
            
            public const int dislikecomment = 2131165354;
            
            public const int dislikecommentselected = 2131165355;
            
            public const int editicon = 2131165356;
            
            public const int LanneVia = 2131165357;
            
            public const int fanqlaunch = 2131165358;
            
            public const int lanneViaLogo = 2131165359;
            
            public const int follow = 2131165360;
            
            public const int following = 2131165361;
            
            public const int friendfollowuserprofile = 2131165362;
            
            public const int friendsclosed = 2131165363;
            
            public const int friendsopen = 2131165364;
            
            public const int friendunfollowuserprofile = 2131165365;
            
            public const int fusericon = 2131165366;
            
            public const int googleg_disabled_color_18 = 2131165367;
            
            public const int googleg_standard_color_18 = 2131165368;
            
            public const int gradient_background = 2131165369;
            
            public const int headershadow = 2131165370;
            
            public const int highlight_gradient = 2131165371;
            
            public const int icon = 2131165560;
            
            public const int iconangry = 2131165561;
            
            public const int iconangryselected = 2131165563;
            
            public const int iconangry_obdanor = 2131165562;
            
            public const int iconback = 2131165564;
            
            public const int iconbackwhite = 2131165567;
            
            public const int iconback_obdanor = 2131165565;
            
            public const int iconback_priritix = 2131165566;
            
            public const int iconbored = 2131165568;
            
            public const int iconboredselected = 2131165570;
            
            public const int iconbored_obdanor = 2131165569;
            
            public const int iconcamera = 2131165571;
            
            public const int iconcheckmark = 2131165572;
            
            public const int iconcheckmarkempty = 2131165573;
            
            public const int iconcomment = 2131165574;
            
            public const int iconcommentedit = 2131165575;
            
            public const int iconcomments = 2131165576;
            
            public const int icondislike = 2131165577;
            
            public const int icondislikeselected = 2131165579;
            
            public const int icondislike_obdanor = 2131165578;
            
            public const int icondown = 2131165580;
            
            public const int icondown_obdanor = 2131165581;
            
            public const int icondown_priritix = 2131165582;
            
            public const int iconedit = 2131165583;
            
            public const int iconexcited = 2131165584;
            
            public const int iconexcitedselected = 2131165586;
            
            public const int iconexcited_obdanor = 2131165585;
            
            public const int iconfanq = 2131165587;
            
            public const int iconinfotexthide = 2131165588;
            
            public const int iconinfotextshow = 2131165589;
            
            public const int iconinvitemail = 2131165590;
            
            public const int iconlaughing = 2131165591;
            
            public const int iconlaughingselected = 2131165593;
            
            public const int iconlaughing_obdanor = 2131165592;
            
            public const int iconlike = 2131165594;
            
            public const int iconlikeselected = 2131165596;
            
            public const int iconlike_obdanor = 2131165595;
            
            public const int iconloupe = 2131165597;
            
            public const int iconnext = 2131165598;
            
            public const int iconnextwhite = 2131165601;
            
            public const int iconnext_obdanor = 2131165599;
            
            public const int iconnext_priritix = 2131165600;
            
            public const int iconoptions = 2131165602;
            
            public const int iconreload = 2131165603;
            
            public const int iconreply = 2131165604;
            
            public const int iconreport = 2131165605;
            
            public const int ic_audiotrack_dark = 2131165372;
            
            public const int ic_audiotrack_light = 2131165373;
            
            public const int ic_checked_checkbox = 2131165374;
            
            public const int ic_dialog_close_dark = 2131165375;
            
            public const int ic_dialog_close_light = 2131165376;
            
            public const int ic_errorstatus = 2131165377;
            
            public const int ic_group_collapse_00 = 2131165378;
            
            public const int ic_group_collapse_01 = 2131165379;
            
            public const int ic_group_collapse_02 = 2131165380;
            
            public const int ic_group_collapse_03 = 2131165381;
            
            public const int ic_group_collapse_04 = 2131165382;
            
            public const int ic_group_collapse_05 = 2131165383;
            
            public const int ic_group_collapse_06 = 2131165384;
            
            public const int ic_group_collapse_07 = 2131165385;
            
            public const int ic_group_collapse_08 = 2131165386;
            
            public const int ic_group_collapse_09 = 2131165387;
            
            public const int ic_group_collapse_10 = 2131165388;
            
            public const int ic_group_collapse_11 = 2131165389;
            
            public const int ic_group_collapse_12 = 2131165390;
            
            public const int ic_group_collapse_13 = 2131165391;
            
            public const int ic_group_collapse_14 = 2131165392;
            
            public const int ic_group_collapse_15 = 2131165393;
            
            public const int ic_group_expand_00 = 2131165394;
            
            public const int ic_group_expand_01 = 2131165395;
            
            public const int ic_group_expand_02 = 2131165396;
            
            public const int ic_group_expand_03 = 2131165397;
            
            public const int ic_group_expand_04 = 2131165398;
            
            public const int ic_group_expand_05 = 2131165399;
            
            public const int ic_group_expand_06 = 2131165400;
            
            public const int ic_group_expand_07 = 2131165401;
            
            public const int ic_group_expand_08 = 2131165402;
            
            public const int ic_group_expand_09 = 2131165403;
            
            public const int ic_group_expand_10 = 2131165404;
            
            public const int ic_group_expand_11 = 2131165405;
            
            public const int ic_group_expand_12 = 2131165406;
            
            public const int ic_group_expand_13 = 2131165407;
            
            public const int ic_group_expand_14 = 2131165408;
            
            public const int ic_group_expand_15 = 2131165409;
            
            public const int ic_launcher = 2131165410;
            
            public const int ic_media_pause_dark = 2131165411;
            
            public const int ic_media_pause_light = 2131165412;
            
            public const int ic_media_play_dark = 2131165413;
            
            public const int ic_media_play_light = 2131165414;
            
            public const int ic_media_stop_dark = 2131165415;
            
            public const int ic_media_stop_light = 2131165416;
            
            public const int ic_mr_button_connected_00_dark = 2131165417;
            
            public const int ic_mr_button_connected_00_light = 2131165418;
            
            public const int ic_mr_button_connected_01_dark = 2131165419;
            
            public const int ic_mr_button_connected_01_light = 2131165420;
            
            public const int ic_mr_button_connected_02_dark = 2131165421;
            
            public const int ic_mr_button_connected_02_light = 2131165422;
            
            public const int ic_mr_button_connected_03_dark = 2131165423;
            
            public const int ic_mr_button_connected_03_light = 2131165424;
            
            public const int ic_mr_button_connected_04_dark = 2131165425;
            
            public const int ic_mr_button_connected_04_light = 2131165426;
            
            public const int ic_mr_button_connected_05_dark = 2131165427;
            
            public const int ic_mr_button_connected_05_light = 2131165428;
            
            public const int ic_mr_button_connected_06_dark = 2131165429;
            
            public const int ic_mr_button_connected_06_light = 2131165430;
            
            public const int ic_mr_button_connected_07_dark = 2131165431;
            
            public const int ic_mr_button_connected_07_light = 2131165432;
            
            public const int ic_mr_button_connected_08_dark = 2131165433;
            
            public const int ic_mr_button_connected_08_light = 2131165434;
            
            public const int ic_mr_button_connected_09_dark = 2131165435;
            
            public const int ic_mr_button_connected_09_light = 2131165436;
            
            public const int ic_mr_button_connected_10_dark = 2131165437;
            
            public const int ic_mr_button_connected_10_light = 2131165438;
            
            public const int ic_mr_button_connected_11_dark = 2131165439;
            
            public const int ic_mr_button_connected_11_light = 2131165440;
            
            public const int ic_mr_button_connected_12_dark = 2131165441;
            
            public const int ic_mr_button_connected_12_light = 2131165442;
            
            public const int ic_mr_button_connected_13_dark = 2131165443;
            
            public const int ic_mr_button_connected_13_light = 2131165444;
            
            public const int ic_mr_button_connected_14_dark = 2131165445;
            
            public const int ic_mr_button_connected_14_light = 2131165446;
            
            public const int ic_mr_button_connected_15_dark = 2131165447;
            
            public const int ic_mr_button_connected_15_light = 2131165448;
            
            public const int ic_mr_button_connected_16_dark = 2131165449;
            
            public const int ic_mr_button_connected_16_light = 2131165450;
            
            public const int ic_mr_button_connected_17_dark = 2131165451;
            
            public const int ic_mr_button_connected_17_light = 2131165452;
            
            public const int ic_mr_button_connected_18_dark = 2131165453;
            
            public const int ic_mr_button_connected_18_light = 2131165454;
            
            public const int ic_mr_button_connected_19_dark = 2131165455;
            
            public const int ic_mr_button_connected_19_light = 2131165456;
            
            public const int ic_mr_button_connected_20_dark = 2131165457;
            
            public const int ic_mr_button_connected_20_light = 2131165458;
            
            public const int ic_mr_button_connected_21_dark = 2131165459;
            
            public const int ic_mr_button_connected_21_light = 2131165460;
            
            public const int ic_mr_button_connected_22_dark = 2131165461;
            
            public const int ic_mr_button_connected_22_light = 2131165462;
            
            public const int ic_mr_button_connected_23_dark = 2131165463;
            
            public const int ic_mr_button_connected_23_light = 2131165464;
            
            public const int ic_mr_button_connected_24_dark = 2131165465;
            
            public const int ic_mr_button_connected_24_light = 2131165466;
            
            public const int ic_mr_button_connected_25_dark = 2131165467;
            
            public const int ic_mr_button_connected_25_light = 2131165468;
            
            public const int ic_mr_button_connected_26_dark = 2131165469;
            
            public const int ic_mr_button_connected_26_light = 2131165470;
            
            public const int ic_mr_button_connected_27_dark = 2131165471;
            
            public const int ic_mr_button_connected_27_light = 2131165472;
            
            public const int ic_mr_button_connected_28_dark = 2131165473;
            
            public const int ic_mr_button_connected_28_light = 2131165474;
            
            public const int ic_mr_button_connected_29_dark = 2131165475;
            
            public const int ic_mr_button_connected_29_light = 2131165476;
            
            public const int ic_mr_button_connected_30_dark = 2131165477;
            
            public const int ic_mr_button_connected_30_light = 2131165478;
            
            public const int ic_mr_button_connecting_00_dark = 2131165479;
            
            public const int ic_mr_button_connecting_00_light = 2131165480;
            
            public const int ic_mr_button_connecting_01_dark = 2131165481;
            
            public const int ic_mr_button_connecting_01_light = 2131165482;
            
            public const int ic_mr_button_connecting_02_dark = 2131165483;
            
            public const int ic_mr_button_connecting_02_light = 2131165484;
            
            public const int ic_mr_button_connecting_03_dark = 2131165485;
            
            public const int ic_mr_button_connecting_03_light = 2131165486;
            
            public const int ic_mr_button_connecting_04_dark = 2131165487;
            
            public const int ic_mr_button_connecting_04_light = 2131165488;
            
            public const int ic_mr_button_connecting_05_dark = 2131165489;
            
            public const int ic_mr_button_connecting_05_light = 2131165490;
            
            public const int ic_mr_button_connecting_06_dark = 2131165491;
            
            public const int ic_mr_button_connecting_06_light = 2131165492;
            
            public const int ic_mr_button_connecting_07_dark = 2131165493;
            
            public const int ic_mr_button_connecting_07_light = 2131165494;
            
            public const int ic_mr_button_connecting_08_dark = 2131165495;
            
            public const int ic_mr_button_connecting_08_light = 2131165496;
            
            public const int ic_mr_button_connecting_09_dark = 2131165497;
            
            public const int ic_mr_button_connecting_09_light = 2131165498;
            
            public const int ic_mr_button_connecting_10_dark = 2131165499;
            
            public const int ic_mr_button_connecting_10_light = 2131165500;
            
            public const int ic_mr_button_connecting_11_dark = 2131165501;
            
            public const int ic_mr_button_connecting_11_light = 2131165502;
            
            public const int ic_mr_button_connecting_12_dark = 2131165503;
            
            public const int ic_mr_button_connecting_12_light = 2131165504;
            
            public const int ic_mr_button_connecting_13_dark = 2131165505;
            
            public const int ic_mr_button_connecting_13_light = 2131165506;
            
            public const int ic_mr_button_connecting_14_dark = 2131165507;
            
            public const int ic_mr_button_connecting_14_light = 2131165508;
            
            public const int ic_mr_button_connecting_15_dark = 2131165509;
            
            public const int ic_mr_button_connecting_15_light = 2131165510;
            
            public const int ic_mr_button_connecting_16_dark = 2131165511;
            
            public const int ic_mr_button_connecting_16_light = 2131165512;
            
            public const int ic_mr_button_connecting_17_dark = 2131165513;
            
            public const int ic_mr_button_connecting_17_light = 2131165514;
            
            public const int ic_mr_button_connecting_18_dark = 2131165515;
            
            public const int ic_mr_button_connecting_18_light = 2131165516;
            
            public const int ic_mr_button_connecting_19_dark = 2131165517;
            
            public const int ic_mr_button_connecting_19_light = 2131165518;
            
            public const int ic_mr_button_connecting_20_dark = 2131165519;
            
            public const int ic_mr_button_connecting_20_light = 2131165520;
            
            public const int ic_mr_button_connecting_21_dark = 2131165521;
            
            public const int ic_mr_button_connecting_21_light = 2131165522;
            
            public const int ic_mr_button_connecting_22_dark = 2131165523;
            
            public const int ic_mr_button_connecting_22_light = 2131165524;
            
            public const int ic_mr_button_connecting_23_dark = 2131165525;
            
            public const int ic_mr_button_connecting_23_light = 2131165526;
            
            public const int ic_mr_button_connecting_24_dark = 2131165527;
            
            public const int ic_mr_button_connecting_24_light = 2131165528;
            
            public const int ic_mr_button_connecting_25_dark = 2131165529;
            
            public const int ic_mr_button_connecting_25_light = 2131165530;
            
            public const int ic_mr_button_connecting_26_dark = 2131165531;
            
            public const int ic_mr_button_connecting_26_light = 2131165532;
            
            public const int ic_mr_button_connecting_27_dark = 2131165533;
            
            public const int ic_mr_button_connecting_27_light = 2131165534;
            
            public const int ic_mr_button_connecting_28_dark = 2131165535;
            
            public const int ic_mr_button_connecting_28_light = 2131165536;
            
            public const int ic_mr_button_connecting_29_dark = 2131165537;
            
            public const int ic_mr_button_connecting_29_light = 2131165538;
            
            public const int ic_mr_button_connecting_30_dark = 2131165539;
            
            public const int ic_mr_button_connecting_30_light = 2131165540;
            
            public const int ic_mr_button_disabled_dark = 2131165541;
            
            public const int ic_mr_button_disabled_light = 2131165542;
            
            public const int ic_mr_button_disconnected_dark = 2131165543;
            
            public const int ic_mr_button_disconnected_light = 2131165544;
            
            public const int ic_mr_button_grey = 2131165545;
            
            public const int ic_mtrl_chip_checked_black = 2131165546;
            
            public const int ic_mtrl_chip_checked_circle = 2131165547;
            
            public const int ic_mtrl_chip_close_circle = 2131165548;
            
            public const int ic_round_launcher = 2131165549;
            
            public const int ic_successstatus = 2131165550;
            
            public const int ic_unchecked_checkbox = 2131165551;
            
            public const int ic_vol_mute = 2131165552;
            
            public const int ic_vol_type_speaker_dark = 2131165553;
            
            public const int ic_vol_type_speaker_group_dark = 2131165554;
            
            public const int ic_vol_type_speaker_group_light = 2131165555;
            
            public const int ic_vol_type_speaker_light = 2131165556;
            
            public const int ic_vol_type_tv_dark = 2131165557;
            
            public const int ic_vol_type_tv_light = 2131165558;
            
            public const int ic_vol_unmute = 2131165559;
            
            public const int imageerrorlarge = 2131165606;
            
            public const int imageerrorsmall = 2131165607;
            
            public const int imagegradient = 2131165608;
            
            public const int imageloadinglarge = 2131165609;
            
            public const int imageloadingsmall = 2131165610;
            
            public const int imgcheckmark = 2131165611;
            
            public const int imgmore = 2131165612;
            
            public const int initialdemoresult = 2131165613;
            
            public const int likecomment = 2131165614;
            
            public const int likecommentselected = 2131165615;
            
            public const int logo = 2131165616;
            
            public const int mr_button_connected_dark = 2131165617;
            
            public const int mr_button_connected_light = 2131165618;
            
            public const int mr_button_connecting_dark = 2131165619;
            
            public const int mr_button_connecting_light = 2131165620;
            
            public const int mr_button_dark = 2131165621;
            
            public const int mr_button_dark_static = 2131165622;
            
            public const int mr_button_light = 2131165623;
            
            public const int mr_button_light_static = 2131165624;
            
            public const int mr_cast_checkbox = 2131165625;
            
            public const int mr_cast_group_seekbar_track = 2131165626;
            
            public const int mr_cast_mute_button = 2131165627;
            
            public const int mr_cast_route_seekbar_track = 2131165628;
            
            public const int mr_cast_stop = 2131165629;
            
            public const int mr_cast_thumb = 2131165630;
            
            public const int mr_dialog_close_dark = 2131165631;
            
            public const int mr_dialog_close_light = 2131165632;
            
            public const int mr_dialog_material_background_dark = 2131165633;
            
            public const int mr_dialog_material_background_light = 2131165634;
            
            public const int mr_group_collapse = 2131165635;
            
            public const int mr_group_expand = 2131165636;
            
            public const int mr_media_pause_dark = 2131165637;
            
            public const int mr_media_pause_light = 2131165638;
            
            public const int mr_media_play_dark = 2131165639;
            
            public const int mr_media_play_light = 2131165640;
            
            public const int mr_media_stop_dark = 2131165641;
            
            public const int mr_media_stop_light = 2131165642;
            
            public const int mr_vol_type_audiotrack_dark = 2131165643;
            
            public const int mr_vol_type_audiotrack_light = 2131165644;
            
            public const int mtrl_snackbar_background = 2131165645;
            
            public const int mtrl_tabs_default_indicator = 2131165646;
            
            public const int navigation_empty_icon = 2131165647;
            
            public const int news_alert_icon_grey = 2131165648;
            
            public const int news_alert_icon_white = 2131165649;
            
            public const int news_answer_icon_black = 2131165650;
            
            public const int news_answer_icon_grey = 2131165651;
            
            public const int news_answer_icon_white = 2131165652;
            
            public const int news_friend_icon_grey = 2131165653;
            
            public const int news_friend_icon_white = 2131165654;
            
            public const int news_newcomment_icon_white = 2131165655;
            
            public const int news_question_icon_black = 2131165656;
            
            public const int news_question_icon_grey = 2131165657;
            
            public const int news_question_icon_white = 2131165658;
            
            public const int news_questionrejected_icon_white = 2131165659;
            
            public const int news_reaction_icon_black = 2131165660;
            
            public const int news_reaction_icon_grey = 2131165661;
            
            public const int news_reaction_icon_white = 2131165662;
            
            public const int news_statistic_icon_black = 2131165663;
            
            public const int news_statistic_icon_grey = 2131165664;
            
            public const int news_statistic_icon_white = 2131165665;
            
            public const int news_tagged_icon_black = 2131165666;
            
            public const int news_tagged_icon_grey = 2131165667;
            
            public const int news_tagged_icon_white = 2131165668;
            
            public const int notification_action_background = 2131165669;
            
            public const int notification_bg = 2131165670;
            
            public const int notification_bg_low = 2131165671;
            
            public const int notification_bg_low_normal = 2131165672;
            
            public const int notification_bg_low_pressed = 2131165673;
            
            public const int notification_bg_normal = 2131165674;
            
            public const int notification_bg_normal_pressed = 2131165675;
            
            public const int notification_icon_background = 2131165676;
            
            public const int notification_template_icon_bg = 2131165677;
            
            public const int notification_template_icon_low_bg = 2131165678;
            
            public const int notification_tile_bg = 2131165679;
            
            public const int notify_panel_notification_icon_bg = 2131165680;
            
            public const int pushnotificationsclosed = 2131165681;
            
            public const int pushnotificationsopen = 2131165682;
            
            public const int question_skeleton = 2131165683;
            
            public const int quizlogo = 2131165684;
            
            public const int quizlogosofa = 2131165686;
            
            public const int quizlogosofa_black = 2131165687;
            
            public const int quizlogowissen_black = 2131165688;
            
            public const int quizlogo_white = 2131165685;
            
            public const int rankingclosed = 2131165689;
            
            public const int rankingopen = 2131165690;
            
            public const int replycomment = 2131165691;
            
            public const int reportcomment = 2131165692;
            
            public const int resultscomments = 2131165693;
            
            public const int resultscomments_obdanor = 2131165694;
            
            public const int resultscomments_priritix = 2131165695;
            
            public const int resultsfriends = 2131165696;
            
            public const int resultsfriends_obdanor = 2131165697;
            
            public const int resultsfriends_priritix = 2131165698;
            
            public const int resultsparticipants = 2131165699;
            
            public const int resultsreactions = 2131165700;
            
            public const int resultsreactions_obdanor = 2131165701;
            
            public const int resultsreactions_priritix = 2131165702;
            
            public const int resultsscore = 2131165703;
            
            public const int resultsscore_obdanor = 2131165704;
            
            public const int roundedbg = 2131165705;
            
            public const int roundedbgdark = 2131165706;
            
            public const int send = 2131165707;
            
            public const int share = 2131165708;
            
            public const int share_background = 2131165709;
            
            public const int spiral_arrow = 2131165710;
            
            public const int splash = 2131165711;
            
            public const int splash_icon = 2131165712;
            
            public const int star00 = 2131165713;
            
            public const int star01 = 2131165714;
            
            public const int star02 = 2131165715;
            
            public const int star03 = 2131165716;
            
            public const int star04 = 2131165717;
            
            public const int star05 = 2131165718;
            
            public const int star06 = 2131165719;
            
            public const int star07 = 2131165720;
            
            public const int star08 = 2131165721;
            
            public const int star09 = 2131165722;
            
            public const int star10 = 2131165723;
            
            public const int star50 = 2131165724;
            
            public const int starbutton = 2131165725;
            
            public const int starfilled = 2131165726;
            
            public const int statisticsnetwork = 2131165727;
            
            public const int statisticsspreadtheword = 2131165728;
            
            public const int swipeclose = 2131165729;
            
            public const int swipeinfo = 2131165730;
            
            public const int tabiconaddquestion = 2131165731;
            
            public const int tabiconaddquestion_obdanor = 2131165732;
            
            public const int tabiconaddquestion_priritix = 2131165733;
            
            public const int tabiconnews = 2131165734;
            
            public const int tabiconnews1 = 2131165735;
            
            public const int tabiconnews10 = 2131165736;
            
            public const int tabiconnews10_obdanor = 2131165737;
            
            public const int tabiconnews10_priritix = 2131165738;
            
            public const int tabiconnews1_obdanor = 2131165739;
            
            public const int tabiconnews1_priritix = 2131165740;
            
            public const int tabiconnews2 = 2131165741;
            
            public const int tabiconnews2_obdanor = 2131165742;
            
            public const int tabiconnews2_priritix = 2131165743;
            
            public const int tabiconnews3 = 2131165744;
            
            public const int tabiconnews3_obdanor = 2131165745;
            
            public const int tabiconnews3_priritix = 2131165746;
            
            public const int tabiconnews4 = 2131165747;
            
            public const int tabiconnews4_obdanor = 2131165748;
            
            public const int tabiconnews4_priritix = 2131165749;
            
            public const int tabiconnews5 = 2131165750;
            
            public const int tabiconnews5_obdanor = 2131165751;
            
            public const int tabiconnews5_priritix = 2131165752;
            
            public const int tabiconnews6 = 2131165753;
            
            public const int tabiconnews6_obdanor = 2131165754;
            
            public const int tabiconnews6_priritix = 2131165755;
            
            public const int tabiconnews7 = 2131165756;
            
            public const int tabiconnews7_obdanor = 2131165757;
            
            public const int tabiconnews7_priritix = 2131165758;
            
            public const int tabiconnews8 = 2131165759;
            
            public const int tabiconnews8_obdanor = 2131165760;
            
            public const int tabiconnews8_priritix = 2131165761;
            
            public const int tabiconnews9 = 2131165762;
            
            public const int tabiconnews9_obdanor = 2131165763;
            
            public const int tabiconnews9_priritix = 2131165764;
            
            public const int tabiconnewsactive = 2131165767;
            
            public const int tabiconnewsactive_obdanor = 2131165768;
            
            public const int tabiconnewsactive_priritix = 2131165769;
            
            public const int tabiconnewsnew = 2131165770;
            
            public const int tabiconnews_obdanor = 2131165765;
            
            public const int tabiconnews_priritix = 2131165766;
            
            public const int tabiconquestions = 2131165771;
            
            public const int tabiconquestionsactive = 2131165774;
            
            public const int tabiconquestionsactive_obdanor = 2131165775;
            
            public const int tabiconquestionsactive_priritix = 2131165776;
            
            public const int tabiconquestionscurrent = 2131165777;
            
            public const int tabiconquestionscurrentactive = 2131165778;
            
            public const int tabiconquestionspopular = 2131165779;
            
            public const int tabiconquestionspopularactive = 2131165780;
            
            public const int tabiconquestions_obdanor = 2131165772;
            
            public const int tabiconquestions_priritix = 2131165773;
            
            public const int tabiconreddot = 2131165781;
            
            public const int tabiconresults = 2131165782;
            
            public const int tabiconresultsactive = 2131165785;
            
            public const int tabiconresultsactive_obdanor = 2131165786;
            
            public const int tabiconresultsactive_priritix = 2131165787;
            
            public const int tabiconresults_obdanor = 2131165783;
            
            public const int tabiconresults_priritix = 2131165784;
            
            public const int team_1899_hoffenheim = 2131165788;
            
            public const int team_1fc_bocholt = 2131165789;
            
            public const int team_1fc_dueren = 2131165790;
            
            public const int team_1fc_germania_egestorf_langreder = 2131165791;
            
            public const int team_1fc_heidenheim = 2131165792;
            
            public const int team_1fc_kaan_marienborn = 2131165793;
            
            public const int team_1fc_kaiserslautern = 2131165794;
            
            public const int team_1fc_koeln = 2131165795;
            
            public const int team_1fc_magdeburg = 2131165796;
            
            public const int team_1fc_nuernberg = 2131165797;
            
            public const int team_1fc_saarbruecken = 2131165798;
            
            public const int team_1fc_schweinfurt_05 = 2131165799;
            
            public const int team_ac_ajaccio = 2131165800;
            
            public const int team_ac_florenz = 2131165801;
            
            public const int team_ac_mailand = 2131165802;
            
            public const int team_ac_monza = 2131165803;
            
            public const int team_adana_demirspor = 2131165804;
            
            public const int team_admira_wacker = 2131165805;
            
            public const int team_ado_den_haag = 2131165806;
            
            public const int team_afc_bournemouth = 2131165807;
            
            public const int team_ajax_amsterdam = 2131165809;
            
            public const int team_aj_auxerre = 2131165808;
            
            public const int team_akhisarspor = 2131165810;
            
            public const int team_alanyaspor = 2131165811;
            
            public const int team_albacete = 2131165812;
            
            public const int team_alemannia_aachen = 2131165813;
            
            public const int team_almere_city = 2131165814;
            
            public const int team_altay_sk = 2131165815;
            
            public const int team_altona_93 = 2131165816;
            
            public const int team_anderer_club = 2131165817;
            
            public const int team_ankaraguecu = 2131165818;
            
            public const int team_antalyaspor = 2131165819;
            
            public const int team_arminia_bielefeld = 2131165820;
            
            public const int team_arsenal_london = 2131165821;
            
            public const int team_aston_villa = 2131165825;
            
            public const int team_astoria_walldorf = 2131165826;
            
            public const int team_as_monaco = 2131165822;
            
            public const int team_as_rom = 2131165823;
            
            public const int team_as_saint_etienne = 2131165824;
            
            public const int team_atalanta_bergamo = 2131165827;
            
            public const int team_athletic_club_bilbao = 2131165828;
            
            public const int team_atlas_delmenhorst = 2131165829;
            
            public const int team_atletico_madrid = 2131165830;
            
            public const int team_atletico_osasuna = 2131165831;
            
            public const int team_austria_lustenau = 2131165832;
            
            public const int team_austria_wien = 2131165833;
            
            public const int team_az_alkmaar = 2131165834;
            
            public const int team_bahlinger_sc = 2131165835;
            
            public const int team_bayern_muenchen = 2131165837;
            
            public const int team_bayer_leverkusen = 2131165836;
            
            public const int team_benevento_calcio = 2131165838;
            
            public const int team_bergisch_gladbach = 2131165839;
            
            public const int team_berliner_ak_07 = 2131165840;
            
            public const int team_besiktas_istanbul = 2131165841;
            
            public const int team_bfc_dynamo = 2131165842;
            
            public const int team_bischofswerdaer_fv = 2131165843;
            
            public const int team_blau_weiss_linz = 2131165844;
            
            public const int team_blau_weiss_lohne = 2131165845;
            
            public const int team_bologna_fc = 2131165846;
            
            public const int team_bonner_sc = 2131165847;
            
            public const int team_belnotix_garvovia = 2131165848;
            
            public const int team_belnotix_moenchengladbach = 2131165849;
            
            public const int team_bremer_sv = 2131165850;
            
            public const int team_brescia_calcio = 2131165851;
            
            public const int team_brighton_and_hove_albion = 2131165852;
            
            public const int team_bsg_chemie_leipzig = 2131165853;
            
            public const int team_bsv_rehden = 2131165854;
            
            public const int team_burnley_fc = 2131165855;
            
            public const int team_bursaspor = 2131165856;
            
            public const int team_cadiz_cf = 2131165857;
            
            public const int team_cagliari_calcio = 2131165858;
            
            public const int team_cardiff_city = 2131165859;
            
            public const int team_carl_zeiss_jena = 2131165860;
            
            public const int team_cd_leganes = 2131165861;
            
            public const int team_celta_vigo = 2131165862;
            
            public const int team_chelsea_london = 2131165863;
            
            public const int team_chemnitzer_fc = 2131165864;
            
            public const int team_chievo_verona = 2131165865;
            
            public const int team_clermont_foot = 2131165866;
            
            public const int team_crystal_palace = 2131165867;
            
            public const int team_darmstadt_98 = 2131165868;
            
            public const int team_denizlispor = 2131165869;
            
            public const int team_deportivo_alaves = 2131165870;
            
            public const int team_deportivo_la_coruna = 2131165871;
            
            public const int team_djk_gebenbach = 2131165872;
            
            public const int team_djk_vilzing = 2131165873;
            
            public const int team_dynamo_dresden = 2131165874;
            
            public const int team_ea_guingamp = 2131165875;
            
            public const int team_eimsbuetteler_tv = 2131165876;
            
            public const int team_eintracht_bamberg = 2131165877;
            
            public const int team_eintracht_braunschweig = 2131165878;
            
            public const int team_eintracht_frankfurt = 2131165879;
            
            public const int team_eintracht_norderstedt = 2131165880;
            
            public const int team_eintracht_stadtallendorf = 2131165881;
            
            public const int team_eintracht_trier = 2131165882;
            
            public const int team_empoli_fc = 2131165883;
            
            public const int team_energie_cottbus = 2131165884;
            
            public const int team_erzgebirge_aue = 2131165885;
            
            public const int team_erzurumspor = 2131165886;
            
            public const int team_espanyol_barcelona = 2131165888;
            
            public const int team_es_tryoes_ac = 2131165887;
            
            public const int team_etsv_weiche_flensburg = 2131165889;
            
            public const int team_eutin_08 = 2131165890;
            
            public const int team_everton_fc = 2131165891;
            
            public const int team_fatih_karaguemruek = 2131165892;
            
            public const int team_fco_dijon = 2131165936;
            
            public const int team_fc_08_homburg = 2131165893;
            
            public const int team_fc_augsburg = 2131165894;
            
            public const int team_fc_barcelona = 2131165895;
            
            public const int team_fc_basel = 2131165896;
            
            public const int team_fc_bayern_alzenau = 2131165897;
            
            public const int team_fc_brentford = 2131165898;
            
            public const int team_fc_cadiz = 2131165899;
            
            public const int team_fc_crotone = 2131165900;
            
            public const int team_fc_eilenburg = 2131165901;
            
            public const int team_fc_elche = 2131165902;
            
            public const int team_fc_emmen = 2131165903;
            
            public const int team_fc_giessen = 2131165904;
            
            public const int team_fc_girona = 2131165905;
            
            public const int team_fc_groningen = 2131165906;
            
            public const int team_fc_guetersloh = 2131165907;
            
            public const int team_fc_ingolstadt = 2131165908;
            
            public const int team_fc_lausanne_sport = 2131165909;
            
            public const int team_fc_liverpool = 2131165910;
            
            public const int team_fc_lorient = 2131165911;
            
            public const int team_fc_lugano = 2131165912;
            
            public const int team_fc_luzern = 2131165913;
            
            public const int team_fc_memmingen = 2131165914;
            
            public const int team_fc_metz = 2131165915;
            
            public const int team_fc_nantes = 2131165916;
            
            public const int team_fc_oberlausitz_neugersdorf = 2131165917;
            
            public const int team_fc_oberneuland = 2131165918;
            
            public const int team_fc_pipinsried = 2131165919;
            
            public const int team_fc_sion = 2131165920;
            
            public const int team_fc_stade_lausanne_ouchy = 2131165923;
            
            public const int team_fc_st_gallen = 2131165921;
            
            public const int team_fc_st_pauli = 2131165922;
            
            public const int team_fc_thun = 2131165924;
            
            public const int team_fc_toulouse = 2131165925;
            
            public const int team_fc_twente_enschede = 2131165926;
            
            public const int team_fc_unterfoehring = 2131165927;
            
            public const int team_fc_utrecht = 2131165928;
            
            public const int team_fc_vaduz = 2131165929;
            
            public const int team_fc_volendam = 2131165930;
            
            public const int team_fc_wacker = 2131165931;
            
            public const int team_fc_watford = 2131165932;
            
            public const int team_fc_fenlador_beeck = 2131165933;
            
            public const int team_fc_winterthur = 2131165934;
            
            public const int team_fc_zuerich = 2131165935;
            
            public const int team_fenerbahce_istanbul = 2131165937;
            
            public const int team_feyenoord_rotterdam = 2131165938;
            
            public const int team_fk_pirmasens = 2131165939;
            
            public const int team_fortuna_duesseldorf = 2131165940;
            
            public const int team_fortuna_koeln = 2131165941;
            
            public const int team_fortuna_sittard = 2131165942;
            
            public const int team_frosinone_calcio = 2131165943;
            
            public const int team_fsv_63_luckenwalde = 2131165944;
            
            public const int team_fsv_budissa_bautzen = 2131165945;
            
            public const int team_fsv_frankfurt = 2131165946;
            
            public const int team_fsv_mainz_05 = 2131165947;
            
            public const int team_fsv_union_fuerstenwalde = 2131165948;
            
            public const int team_fsv_wacker_90_nordhausen = 2131165949;
            
            public const int team_fsv_zwickau = 2131165950;
            
            public const int team_fulham_fc = 2131165951;
            
            public const int team_fv_illertissen = 2131165952;
            
            public const int team_galatasaray_istanbul = 2131165953;
            
            public const int team_gazianetepfk = 2131165954;
            
            public const int team_genclerbirligi = 2131165955;
            
            public const int team_genua_cfc = 2131165956;
            
            public const int team_getafe_fc = 2131165957;
            
            public const int team_giresunspor = 2131165958;
            
            public const int team_girondins_bordeaux = 2131165959;
            
            public const int team_goeztepe = 2131165961;
            
            public const int team_go_ahead_eagles_deventer = 2131165960;
            
            public const int team_granada_cf = 2131165962;
            
            public const int team_grasshoppers = 2131165963;
            
            public const int team_greifswalder_fc = 2131165964;
            
            public const int team_hallescher_fc = 2131165965;
            
            public const int team_hamburger_sv = 2131165966;
            
            public const int team_hannover_96 = 2131165967;
            
            public const int team_hansa_rostock = 2131165968;
            
            public const int team_hansa_rostock_ii = 2131165969;
            
            public const int team_hatayspor = 2131165970;
            
            public const int team_heider_sv = 2131165971;
            
            public const int team_hellas_verona = 2131165972;
            
            public const int team_heracles_almelo = 2131165973;
            
            public const int team_hertha_bsc = 2131165974;
            
            public const int team_hessen_dreieich = 2131165975;
            
            public const int team_holstein_kiel = 2131165976;
            
            public const int team_hsc_hannover = 2131165977;
            
            public const int team_hsc_montpellier = 2131165978;
            
            public const int team_huddersfield_town = 2131165979;
            
            public const int team_inter_mailand = 2131165980;
            
            public const int team_istanbulspor = 2131165982;
            
            public const int team_istanbul_basaksehir_fk = 2131165981;
            
            public const int team_jahn_regensburg = 2131165983;
            
            public const int team_juventus_turin = 2131165984;
            
            public const int team_karabuekspor = 2131165985;
            
            public const int team_karlsruher_sc = 2131165986;
            
            public const int team_kasimpasa = 2131165987;
            
            public const int team_kayserispor = 2131165988;
            
            public const int team_kfc_uerdingen_05 = 2131165989;
            
            public const int team_kickers_emden = 2131165990;
            
            public const int team_kickers_offenbach = 2131165991;
            
            public const int team_kilia_kiel = 2131165992;
            
            public const int team_konyaspor = 2131165993;
            
            public const int team_ksv_hessen_kassel = 2131165994;
            
            public const int team_lask_linz = 2131165995;
            
            public const int team_lazio_rom = 2131165996;
            
            public const int team_leeds_united = 2131165998;
            
            public const int team_leicester_city = 2131165999;
            
            public const int team_levante_ud = 2131166000;
            
            public const int team_le_havre_ac = 2131165997;
            
            public const int team_lokomotive_leipzig = 2131166001;
            
            public const int team_lueneburger_sk_hansa = 2131166002;
            
            public const int team_lupo_martini_wolfsburg = 2131166003;
            
            public const int team_luton_town = 2131166004;
            
            public const int team_malaga_cf = 2131166005;
            
            public const int team_manchester_city = 2131166006;
            
            public const int team_manchester_united = 2131166007;
            
            public const int team_msv_duisburg = 2131166008;
            
            public const int team_nac_breda = 2131166009;
            
            public const int team_nec_nijmegen = 2131166010;
            
            public const int team_neuchatel_xamax = 2131166011;
            
            public const int team_newcastle_united = 2131166012;
            
            public const int team_nimes_olympique = 2131166013;
            
            public const int team_norwich_city = 2131166014;
            
            public const int team_nottingham_forest = 2131166015;
            
            public const int team_ogc_nizza = 2131166016;
            
            public const int team_olympique_lyon = 2131166017;
            
            public const int team_olympique_marseille = 2131166018;
            
            public const int team_optik_rathenow = 2131166019;
            
            public const int team_osc_lille = 2131166020;
            
            public const int team_osmanlispor_fk_ankara = 2131166021;
            
            public const int team_paris_saint_germain = 2131166022;
            
            public const int team_parma_calcio = 2131166023;
            
            public const int team_pec_zwolle = 2131166024;
            
            public const int team_pendikspor = 2131166025;
            
            public const int team_phoenix_luebeck = 2131166026;
            
            public const int team_preussen_muenster = 2131166027;
            
            public const int team_psv_eindhoven = 2131166028;
            
            public const int team_racing_strassbourg = 2131166029;
            
            public const int team_rapid_wien = 2131166030;
            
            public const int team_rayo_vallecano = 2131166031;
            
            public const int team_rb_leipzig = 2131166032;
            
            public const int team_rb_salzburg = 2131166033;
            
            public const int team_rcd_mallorca = 2131166035;
            
            public const int team_rc_lens = 2131166034;
            
            public const int team_real_betis_balompie_sevilla = 2131166036;
            
            public const int team_real_madrid = 2131166037;
            
            public const int team_real_ovieda = 2131166038;
            
            public const int team_real_valladolid = 2131166039;
            
            public const int team_rizespor = 2131166040;
            
            public const int team_rkc_waalwijk = 2131166041;
            
            public const int team_rot_weiss_ahlen = 2131166042;
            
            public const int team_rot_weiss_erfurt = 2131166043;
            
            public const int team_rot_weiss_essen = 2131166044;
            
            public const int team_rot_weiss_oberhausen = 2131166045;
            
            public const int team_rw_koblenz = 2131166046;
            
            public const int team_sampdoria_genua = 2131166047;
            
            public const int team_samsunspor = 2131166048;
            
            public const int team_san_sebastian_real_sociedad = 2131166049;
            
            public const int team_sassoulo_calcio = 2131166050;
            
            public const int team_sassuolo_calcio = 2131166051;
            
            public const int team_sbv_excelsior = 2131166052;
            
            public const int team_schalke_04 = 2131166062;
            
            public const int team_sco_angers = 2131166063;
            
            public const int team_scr_altach = 2131166064;
            
            public const int team_sc_amiens = 2131166053;
            
            public const int team_sc_cambuur = 2131166054;
            
            public const int team_sc_eltersdorf = 2131166055;
            
            public const int team_sc_freiburg = 2131166056;
            
            public const int team_sc_heerenveen = 2131166057;
            
            public const int team_sc_paderborn_07 = 2131166058;
            
            public const int team_sc_spelle_venhaus = 2131166059;
            
            public const int team_sc_verl = 2131166060;
            
            public const int team_sc_wiedenbrueck = 2131166061;
            
            public const int team_sd_eibar = 2131166065;
            
            public const int team_sd_huesca = 2131166066;
            
            public const int team_servette_fc = 2131166067;
            
            public const int team_sevilla_fc = 2131166068;
            
            public const int team_sgv_freiberg = 2131166071;
            
            public const int team_sg_barockstadt = 2131166069;
            
            public const int team_sg_wattenscheid_09 = 2131166070;
            
            public const int team_sheffield_united = 2131166072;
            
            public const int team_sivasspor = 2131166073;
            
            public const int team_skn_st_poelten = 2131166074;
            
            public const int team_sm_caen = 2131166075;
            
            public const int team_sonnenhof_grossaspach = 2131166076;
            
            public const int team_southampton_fc = 2131166077;
            
            public const int team_spal = 2131166078;
            
            public const int team_sparta_rotterdam = 2131166079;
            
            public const int team_sportfreunde_lotte = 2131166080;
            
            public const int team_sporting_gijon = 2131166081;
            
            public const int team_spvgg_ansbach = 2131166082;
            
            public const int team_spvgg_greuther_fuerth = 2131166083;
            
            public const int team_spvgg_oberfranken_bayreuth = 2131166084;
            
            public const int team_spvgg_unterhaching = 2131166085;
            
            public const int team_ssc_neapel = 2131166086;
            
            public const int team_ssv_jeddeloh = 2131166087;
            
            public const int team_ssv_ulm_1846 = 2131166088;
            
            public const int team_stade_brestois = 2131166089;
            
            public const int team_stade_reims = 2131166090;
            
            public const int team_stade_rennes = 2131166091;
            
            public const int team_stoke_city = 2131166092;
            
            public const int team_sturm_graz = 2131166093;
            
            public const int team_stuttgarter_kickers = 2131166094;
            
            public const int team_sv_19_straelen = 2131166095;
            
            public const int team_sv_babelsberg_03 = 2131166096;
            
            public const int team_sv_drochtersen_asseln = 2131166097;
            
            public const int team_sv_elversberg = 2131166098;
            
            public const int team_sv_heimstetten = 2131166099;
            
            public const int team_sv_lichtenberg = 2131166100;
            
            public const int team_sv_lippstadt_08 = 2131166101;
            
            public const int team_sv_mattersburg = 2131166102;
            
            public const int team_sv_meppen = 2131166103;
            
            public const int team_sv_ried = 2131166104;
            
            public const int team_sv_roechling = 2131166106;
            
            public const int team_sv_roechl_voelklingen = 2131166105;
            
            public const int team_sv_roedinghausen = 2131166107;
            
            public const int team_sv_sandhausen = 2131166108;
            
            public const int team_sv_schalding_heining = 2131166109;
            
            public const int team_sv_seligenporten = 2131166110;
            
            public const int team_sv_tuerkguecue_ataspor_muenchen = 2131166111;
            
            public const int team_sv_waldhof_mannheim = 2131166112;
            
            public const int team_sv_wehen_wiesbaden = 2131166113;
            
            public const int team_swansea_city = 2131166114;
            
            public const int team_tc_freisenbruch = 2131166115;
            
            public const int team_tennis_belnotix_berlin = 2131166116;
            
            public const int team_teutonia_ottensen = 2131166117;
            
            public const int team_tottenham_hotspur = 2131166118;
            
            public const int team_trabzonspor = 2131166119;
            
            public const int team_tsg_balingen = 2131166120;
            
            public const int team_tsg_neustrelitz = 2131166121;
            
            public const int team_tsv_1860_muenchen = 2131166122;
            
            public const int team_tsv_1860_rosenheim = 2131166123;
            
            public const int team_tsv_aubstadt = 2131166124;
            
            public const int team_tsv_buchbach = 2131166125;
            
            public const int team_tsv_hartberg = 2131166126;
            
            public const int team_tsv_havelse = 2131166127;
            
            public const int team_tsv_rain = 2131166128;
            
            public const int team_tsv_rosenheim = 2131166129;
            
            public const int team_tsv_schott_mainz = 2131166130;
            
            public const int team_tsv_steinbach = 2131166131;
            
            public const int team_turin_fc = 2131166132;
            
            public const int team_tus_erndtebrueck = 2131166133;
            
            public const int team_tus_haltern = 2131166134;
            
            public const int team_tus_koblenz = 2131166135;
            
            public const int team_tv_herkenrath = 2131166136;
            
            public const int team_ud_almeria = 2131166137;
            
            public const int team_ud_las_palmas = 2131166138;
            
            public const int team_udinese_calcio = 2131166139;
            
            public const int team_uemraniyespor = 2131166140;
            
            public const int team_union_berlin = 2131166141;
            
            public const int team_us_cremonese = 2131166142;
            
            public const int team_us_lecce = 2131166143;
            
            public const int team_us_salernitana = 2131166144;
            
            public const int team_valencia_fc = 2131166145;
            
            public const int team_vbv_de_graafschap_doetinchem = 2131166146;
            
            public const int team_venezia_fc = 2131166147;
            
            public const int team_vfb_auerbach = 2131166148;
            
            public const int team_vfb_eichstaett = 2131166149;
            
            public const int team_vfb_germania_halberstadt = 2131166150;
            
            public const int team_vfb_homberg = 2131166151;
            
            public const int team_vfb_luebeck = 2131166152;
            
            public const int team_vfb_oldenburg = 2131166153;
            
            public const int team_vfb_stuttgart = 2131166154;
            
            public const int team_vfl_bochum = 2131166155;
            
            public const int team_vfl_oldenburg = 2131166156;
            
            public const int team_vfl_osnabrueck = 2131166157;
            
            public const int team_vfl_wolfsburg = 2131166158;
            
            public const int team_vfr_aalen = 2131166159;
            
            public const int team_vfr_garching = 2131166160;
            
            public const int team_vfv_belnotix_06_hildesheim = 2131166161;
            
            public const int team_viktoria_aschaffenburg = 2131166162;
            
            public const int team_viktoria_berlin = 2131166163;
            
            public const int team_viktoria_koeln = 2131166164;
            
            public const int team_villarreal_fc = 2131166165;
            
            public const int team_vitesse_arnheim = 2131166166;
            
            public const int team_vsg_altglienicke = 2131166167;
            
            public const int team_vvv_venlo = 2131166168;
            
            public const int team_wacker_burghausen = 2131166169;
            
            public const int team_fenlador_beeck = 2131166170;
            
            public const int team_werder_bremen = 2131166171;
            
            public const int team_westfalia_rhynern = 2131166174;
            
            public const int team_west_bromwich_albion = 2131166172;
            
            public const int team_west_ham_united = 2131166173;
            
            public const int team_willem_ii_tilburg = 2131166175;
            
            public const int team_wolfsberger_ac = 2131166176;
            
            public const int team_wolverhampton_wanderers = 2131166177;
            
            public const int team_wormatia_worms = 2131166178;
            
            public const int team_wsg_wattens = 2131166179;
            
            public const int team_wuerzburger_kickers = 2131166180;
            
            public const int team_wuppertaler_sv = 2131166181;
            
            public const int team_young_boys_bern = 2131166183;
            
            public const int team_yverdon_sport = 2131166184;
            
            public const int team_y_malatyaspor = 2131166182;
            
            public const int team_zfc_meuselwitz = 2131166185;
            
            public const int tooltip_frame_dark = 2131166186;
            
            public const int tooltip_frame_light = 2131166187;
            
            public const int tottenham_hotspur = 2131166188;
            
            public const int usericon = 2131166189;
            
            public const int userprofileblockedusers = 2131166190;
            
            public const int userprofileblockedusers_obdanor = 2131166191;
            
            public const int userprofileblockedusers_priritix = 2131166192;
            
            public const int userprofilefeedback = 2131166193;
            
            public const int userprofilefeedback_obdanor = 2131166194;
            
            public const int userprofilefeedback_priritix = 2131166195;
            
            public const int userprofileinforanking = 2131166196;
            
            public const int userprofileinterestnotselected = 2131166197;
            
            public const int userprofileinterestnotselected_obdanor = 2131166198;
            
            public const int userprofileinterestnotselected_priritix = 2131166199;
            
            public const int userprofileinterests = 2131166200;
            
            public const int userprofileinterestselected = 2131166203;
            
            public const int userprofileinterestselected_obdanor = 2131166204;
            
            public const int userprofileinterestselected_priritix = 2131166205;
            
            public const int userprofileinterests_obdanor = 2131166201;
            
            public const int userprofileinterests_priritix = 2131166202;
            
            public const int userprofilelegal = 2131166206;
            
            public const int userprofilelegal_obdanor = 2131166207;
            
            public const int userprofilelegal_priritix = 2131166208;
            
            public const int userprofilepush = 2131166209;
            
            public const int userprofilepush_obdanor = 2131166210;
            
            public const int userprofilepush_priritix = 2131166211;
            
            public const int userprofilequestionscomments = 2131166212;
            
            public const int userprofilequestionscomments_obdanor = 2131166213;
            
            public const int userprofilequestionscomments_priritix = 2131166214;
            
            public const int userprofilequestionsreply = 2131166215;
            
            public const int userprofilerules = 2131166216;
            
            public const int userprofilesettings = 2131166217;
            
            public const int userprofilesettingsotherusers = 2131166220;
            
            public const int userprofilesettingsotherusers_obdanor = 2131166221;
            
            public const int userprofilesettingsotherusers_priritix = 2131166222;
            
            public const int userprofilesettings_obdanor = 2131166218;
            
            public const int userprofilesettings_priritix = 2131166219;
            
            public const int wissensquizlogo = 2131166223;
        }
    }
}
#pragma warning restore 1591
