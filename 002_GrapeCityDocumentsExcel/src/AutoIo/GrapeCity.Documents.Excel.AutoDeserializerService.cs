/*
 * Pairs a long, fixed list of model types with handlers while the formatter's schemas are set up.
 * The single method overrides a SerializablePart hook and runs straight through. For every type it
 * calls builder.a with that type written as an explicit type argument, and passes one named static
 * member of CachedHandlers.owq. It keeps no state in the class; all of its effect goes to the
 * builder passed in. The calls run top to bottom in the written order, with no branches, loops or
 * checks.
 */
using System.Linq.Expressions;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.ChartEx;
using GrapeCity.Documents.Excel.AutoIo.Drawing;

namespace GrapeCity.Documents.Excel.AutoIo
{
	internal partial class AutoIoFormatter : SerializablePart
	{
		/// <summary>
		/// As a protected override, this method is reached through SerializablePart, so the base
		/// type decides when it runs and which builder it gets; the method only makes the calls
		/// below and returns nothing. There is no try/catch, so if any call throws, the lines below
		/// it never run and the builder is left with only the pairs added before the failure.
		/// </summary>
		protected override void RegisterSchemas(SchemaBuilder builder)
		{
			// Each line names both halves of its pair explicitly: the type argument is written out
			// rather than inferred, and the CachedHandlers.owq member is chosen by name. To change
			// what a type is paired with, edit only the member on its line. Moving lines around
			// does not re-pair anything.
			builder.a<ChartExModel>(CachedHandlers.owq.a);
			// These Drawing types are written with their full namespace even though that namespace
			// is already imported. This pins the type argument to the Drawing namespace even if
			// another imported namespace has a type with the same short name.
			builder.a<GrapeCity.Documents.Excel.AutoIo.Drawing.dxh>(CachedHandlers.owq.b);
			builder.a<GrapeCity.Documents.Excel.AutoIo.Drawing.dxg>(CachedHandlers.owq.c);
			builder.a<eha>(CachedHandlers.owq.d);
			builder.a<GrapeCity.Documents.Excel.AutoIo.Drawing.dww>(CachedHandlers.owq.e);
			// ChartText and the other descriptive names here are written without a namespace and
			// resolve through the usings. If a type with the same short name were added to a
			// second imported namespace, these lines would become ambiguous references and stop
			// compiling.
			builder.a<ChartText>(CachedHandlers.owq.f);
			builder.a<TextRuns>(CachedHandlers.owq.g);
			builder.a<ChartMetadata>(CachedHandlers.owq.h);
			builder.a<SeriesInfo>(CachedHandlers.owq.i);
			builder.a<ChartCaption>(CachedHandlers.owq.j);
			builder.a<SeriesColor>(CachedHandlers.owq.k);
			// The member names are not consecutive: k is followed by m, then o, then q, and no
			// line here passes l, n or p. DataPointStyle, for instance, goes with m, not with the
			// letter after k. Counting positions in owq therefore does not find a type's handler;
			// read the member name on the line instead.
			builder.a<DataPointStyle>(CachedHandlers.owq.m);
			builder.a<SeriesStyle>(CachedHandlers.owq.o);
			builder.a<ChartSeries>(CachedHandlers.owq.q);
			builder.a<StyleCollection>(CachedHandlers.owq.r);
			// From here the type names are not in sorted order. For example, eet is followed by
			// dvr, and dws sits between dwb and dwf. To find a type's line, search for its name
			// rather than scanning by position.
			builder.a<eeb>(CachedHandlers.owq.s);
			builder.a<eec>(CachedHandlers.owq.t);
			builder.a<eed>(CachedHandlers.owq.w);
			builder.a<eee>(CachedHandlers.owq.y);
			builder.a<eef>(CachedHandlers.owq.z);
			builder.a<eeg>(CachedHandlers.owq.aa);
			builder.a<eeh>(CachedHandlers.owq.ab);
			builder.a<eei>(CachedHandlers.owq.ad);
			builder.a<eej>(CachedHandlers.owq.ae);
			builder.a<eek>(CachedHandlers.owq.af);
			builder.a<eel>(CachedHandlers.owq.ah);
			builder.a<eem>(CachedHandlers.owq.ai);
			builder.a<een>(CachedHandlers.owq.aj);
			builder.a<eeo>(CachedHandlers.owq.ak);
			builder.a<eep>(CachedHandlers.owq.al);
			builder.a<eeq>(CachedHandlers.owq.am);
			builder.a<eer>(CachedHandlers.owq.an);
			builder.a<ees>(CachedHandlers.owq.ao);
			builder.a<eet>(CachedHandlers.owq.ap);
			builder.a<dvr>(CachedHandlers.owq.aq);
			builder.a<dvs>(CachedHandlers.owq.ar);
			// The @ prefix allows as to be used as a member name, since as is a C# keyword. The
			// same escape is needed for in and is further down, and or carries it as well.
			builder.a<dvt>(CachedHandlers.owq.@as);
			builder.a<dvv>(CachedHandlers.owq.au);
			builder.a<dvx>(CachedHandlers.owq.ba);
			builder.a<dvz>(CachedHandlers.owq.bc);
			builder.a<dwa>(CachedHandlers.owq.bd);
			builder.a<dwb>(CachedHandlers.owq.bf);
			builder.a<dws>(CachedHandlers.owq.bg);
			builder.a<dwf>(CachedHandlers.owq.bm);
			builder.a<dwh>(CachedHandlers.owq.bn);
			builder.a<dwi>(CachedHandlers.owq.bo);
			builder.a<dwj>(CachedHandlers.owq.bp);
			builder.a<dwl>(CachedHandlers.owq.br);
			builder.a<dwn>(CachedHandlers.owq.bs);
			builder.a<dwo>(CachedHandlers.owq.bt);
			builder.a<dwp>(CachedHandlers.owq.bv);
			builder.a<dwq>(CachedHandlers.owq.bw);
			builder.a<dwe>(CachedHandlers.owq.bx);
			builder.a<dwc>(CachedHandlers.owq.by);
			builder.a<dwd>(CachedHandlers.owq.ca);
			builder.a<drf>(CachedHandlers.owq.cc);
			builder.a<dwu>(CachedHandlers.owq.cd);
			builder.a<dwv>(CachedHandlers.owq.cg);
			builder.a<eeu>(CachedHandlers.owq.ch);
			builder.a<eev>(CachedHandlers.owq.ci);
			builder.a<eew>(CachedHandlers.owq.cj);
			builder.a<eex>(CachedHandlers.owq.ck);
			builder.a<drg>(CachedHandlers.owq.cl);
			builder.a<eey>(CachedHandlers.owq.cn);
			builder.a<dty>(CachedHandlers.owq.cp);
			builder.a<dtz>(CachedHandlers.owq.cq);
			builder.a<dua>(CachedHandlers.owq.cr);
			builder.a<dub>(CachedHandlers.owq.cs);
			builder.a<dtt>(CachedHandlers.owq.cu);
			builder.a<dtd>(CachedHandlers.owq.cz);
			builder.a<dxc>(CachedHandlers.owq.db);
			builder.a<dxd>(CachedHandlers.owq.dc);
			builder.a<dtg>(CachedHandlers.owq.dd);
			builder.a<dth>(CachedHandlers.owq.df);
			builder.a<dte>(CachedHandlers.owq.dg);
			builder.a<dtr>(CachedHandlers.owq.dh);
			builder.a<dts>(CachedHandlers.owq.di);
			builder.a<dtu>(CachedHandlers.owq.dl);
			builder.a<dti>(CachedHandlers.owq.dm);
			builder.a<dtw>(CachedHandlers.owq.ds);
			builder.a<dtl>(CachedHandlers.owq.dt);
			builder.a<dtm>(CachedHandlers.owq.dv);
			builder.a<dtp>(CachedHandlers.owq.dx);
			builder.a<dtq>(CachedHandlers.owq.dy);
			builder.a<dta>(CachedHandlers.owq.ea);
			builder.a<dxb>(CachedHandlers.owq.eb);
			builder.a<dxe>(CachedHandlers.owq.ec);
			builder.a<duc>(CachedHandlers.owq.ee);
			builder.a<dud>(CachedHandlers.owq.ef);
			builder.a<due>(CachedHandlers.owq.ei);
			builder.a<duf>(CachedHandlers.owq.ej);
			builder.a<dug>(CachedHandlers.owq.ek);
			builder.a<duh>(CachedHandlers.owq.el);
			builder.a<dui>(CachedHandlers.owq.en);
			builder.a<dst>(CachedHandlers.owq.eo);
			builder.a<dsu>(CachedHandlers.owq.ep);
			builder.a<dsv>(CachedHandlers.owq.eq);
			builder.a<dsq>(CachedHandlers.owq.er);
			builder.a<dsr>(CachedHandlers.owq.et);
			builder.a<dss>(CachedHandlers.owq.ew);
			builder.a<dsw>(CachedHandlers.owq.ez);
			builder.a<dtv>(CachedHandlers.owq.fa);
			builder.a<dtc>(CachedHandlers.owq.fb);
			builder.a<eez>(CachedHandlers.owq.fc);
			builder.a<dup>(CachedHandlers.owq.fg);
			builder.a<duq>(CachedHandlers.owq.fh);
			builder.a<efa>(CachedHandlers.owq.fl);
			builder.a<dus>(CachedHandlers.owq.fm);
			builder.a<efb>(CachedHandlers.owq.fn);
			builder.a<duu>(CachedHandlers.owq.fr);
			builder.a<efc>(CachedHandlers.owq.fv);
			builder.a<duw>(CachedHandlers.owq.fw);
			builder.a<efd>(CachedHandlers.owq.fx);
			builder.a<duy>(CachedHandlers.owq.fy);
			builder.a<efe>(CachedHandlers.owq.fz);
			builder.a<dva>(CachedHandlers.owq.ga);
			builder.a<dvb>(CachedHandlers.owq.gb);
			builder.a<dvc>(CachedHandlers.owq.gd);
			builder.a<dvd>(CachedHandlers.owq.ge);
			builder.a<dve>(CachedHandlers.owq.gf);
			builder.a<dvf>(CachedHandlers.owq.gg);
			builder.a<dvg>(CachedHandlers.owq.gi);
			builder.a<dvh>(CachedHandlers.owq.gk);
			builder.a<dvi>(CachedHandlers.owq.gm);
			builder.a<dvj>(CachedHandlers.owq.go);
			builder.a<dvk>(CachedHandlers.owq.gq);
			builder.a<dvl>(CachedHandlers.owq.gr);
			builder.a<eff>(CachedHandlers.owq.gs);
			builder.a<efg>(CachedHandlers.owq.gt);
			builder.a<efh>(CachedHandlers.owq.gv);
			builder.a<efi>(CachedHandlers.owq.ha);
			builder.a<efj>(CachedHandlers.owq.hb);
			builder.a<efk>(CachedHandlers.owq.hc);
			builder.a<efl>(CachedHandlers.owq.hd);
			builder.a<efm>(CachedHandlers.owq.he);
			builder.a<efn>(CachedHandlers.owq.hf);
			builder.a<efo>(CachedHandlers.owq.hg);
			builder.a<efp>(CachedHandlers.owq.hi);
			builder.a<efq>(CachedHandlers.owq.hj);
			builder.a<efr>(CachedHandlers.owq.hk);
			builder.a<efs>(CachedHandlers.owq.hm);
			builder.a<eft>(CachedHandlers.owq.hn);
			builder.a<efu>(CachedHandlers.owq.ho);
			builder.a<efv>(CachedHandlers.owq.hp);
			builder.a<efw>(CachedHandlers.owq.hs);
			builder.a<efx>(CachedHandlers.owq.hu);
			builder.a<efy>(CachedHandlers.owq.hv);
			builder.a<efz>(CachedHandlers.owq.hx);
			builder.a<ega>(CachedHandlers.owq.hy);
			builder.a<egb>(CachedHandlers.owq.ib);
			builder.a<egc>(CachedHandlers.owq.ic);
			builder.a<egd>(CachedHandlers.owq.ie);
			builder.a<ege>(CachedHandlers.owq.ig);
			builder.a<egf>(CachedHandlers.owq.ih);
			builder.a<egg>(CachedHandlers.owq.ii);
			builder.a<egh>(CachedHandlers.owq.ij);
			builder.a<egi>(CachedHandlers.owq.ik);
			builder.a<egj>(CachedHandlers.owq.im);
			// @in is the member named in, written verbatim because in is a keyword.
			builder.a<egk>(CachedHandlers.owq.@in);
			builder.a<egl>(CachedHandlers.owq.ip);
			builder.a<egm>(CachedHandlers.owq.ir);
			// @is is the member named is, escaped the same way.
			builder.a<egn>(CachedHandlers.owq.@is);
			builder.a<ego>(CachedHandlers.owq.iu);
			builder.a<egp>(CachedHandlers.owq.ix);
			builder.a<egq>(CachedHandlers.owq.iy);
			builder.a<egr>(CachedHandlers.owq.iz);
			builder.a<egs>(CachedHandlers.owq.ja);
			builder.a<egt>(CachedHandlers.owq.jb);
			builder.a<egu>(CachedHandlers.owq.jc);
			// dvw sits between egu and egv. As with the other out-of-sequence names, its place in
			// the list only sets the point at which its call runs.
			builder.a<dvw>(CachedHandlers.owq.jd);
			builder.a<egv>(CachedHandlers.owq.je);
			builder.a<egw>(CachedHandlers.owq.jl);
			builder.a<egx>(CachedHandlers.owq.jr);
			builder.a<egy>(CachedHandlers.owq.js);
			builder.a<dxo>(CachedHandlers.owq.jt);
			builder.a<dxp>(CachedHandlers.owq.jw);
			builder.a<dxq>(CachedHandlers.owq.jx);
			builder.a<dxr>(CachedHandlers.owq.jy);
			builder.a<dxs>(CachedHandlers.owq.jz);
			builder.a<dxt>(CachedHandlers.owq.ka);
			builder.a<dxu>(CachedHandlers.owq.kc);
			builder.a<dxv>(CachedHandlers.owq.kf);
			builder.a<dxw>(CachedHandlers.owq.kj);
			builder.a<dxx>(CachedHandlers.owq.kk);
			builder.a<dxy>(CachedHandlers.owq.kl);
			builder.a<dxz>(CachedHandlers.owq.kp);
			builder.a<dya>(CachedHandlers.owq.kt);
			builder.a<dyb>(CachedHandlers.owq.ku);
			builder.a<dyc>(CachedHandlers.owq.kw);
			builder.a<dyd>(CachedHandlers.owq.kx);
			builder.a<dye>(CachedHandlers.owq.ky);
			builder.a<dyf>(CachedHandlers.owq.kz);
			builder.a<dtf>(CachedHandlers.owq.lb);
			builder.a<dyg>(CachedHandlers.owq.lc);
			builder.a<dtk>(CachedHandlers.owq.le);
			builder.a<dyh>(CachedHandlers.owq.lf);
			builder.a<dyi>(CachedHandlers.owq.lj);
			builder.a<dyj>(CachedHandlers.owq.lm);
			builder.a<dyk>(CachedHandlers.owq.ln);
			builder.a<dyl>(CachedHandlers.owq.lr);
			builder.a<dym>(CachedHandlers.owq.lv);
			builder.a<dyn>(CachedHandlers.owq.lx);
			builder.a<dyo>(CachedHandlers.owq.ly);
			builder.a<dyp>(CachedHandlers.owq.ma);
			builder.a<dyq>(CachedHandlers.owq.mb);
			builder.a<dyr>(CachedHandlers.owq.mc);
			builder.a<dys>(CachedHandlers.owq.md);
			builder.a<dyt>(CachedHandlers.owq.me);
			builder.a<dyu>(CachedHandlers.owq.mf);
			builder.a<dyv>(CachedHandlers.owq.mg);
			builder.a<dyw>(CachedHandlers.owq.mh);
			builder.a<dyx>(CachedHandlers.owq.mi);
			builder.a<dyy>(CachedHandlers.owq.mj);
			builder.a<dyz>(CachedHandlers.owq.mk);
			builder.a<dza>(CachedHandlers.owq.ml);
			builder.a<dzb>(CachedHandlers.owq.mm);
			builder.a<dzc>(CachedHandlers.owq.mn);
			builder.a<dzd>(CachedHandlers.owq.mo);
			builder.a<dze>(CachedHandlers.owq.mp);
			builder.a<dzf>(CachedHandlers.owq.mq);
			builder.a<dzg>(CachedHandlers.owq.mr);
			builder.a<dzh>(CachedHandlers.owq.ms);
			builder.a<dzi>(CachedHandlers.owq.mt);
			builder.a<dzj>(CachedHandlers.owq.mu);
			builder.a<dzk>(CachedHandlers.owq.mv);
			builder.a<dzl>(CachedHandlers.owq.mw);
			builder.a<dzm>(CachedHandlers.owq.mx);
			builder.a<dzn>(CachedHandlers.owq.my);
			builder.a<dzo>(CachedHandlers.owq.mz);
			builder.a<dzp>(CachedHandlers.owq.na);
			builder.a<dzq>(CachedHandlers.owq.nb);
			builder.a<dzr>(CachedHandlers.owq.nc);
			builder.a<dzs>(CachedHandlers.owq.nd);
			builder.a<dzt>(CachedHandlers.owq.nf);
			builder.a<dzu>(CachedHandlers.owq.nh);
			builder.a<dzv>(CachedHandlers.owq.ni);
			builder.a<dzw>(CachedHandlers.owq.nj);
			builder.a<dzx>(CachedHandlers.owq.nl);
			builder.a<dzy>(CachedHandlers.owq.nn);
			builder.a<dzz>(CachedHandlers.owq.np);
			builder.a<eaa>(CachedHandlers.owq.nr);
			builder.a<eab>(CachedHandlers.owq.ns);
			builder.a<eac>(CachedHandlers.owq.nu);
			builder.a<ead>(CachedHandlers.owq.ny);
			builder.a<eae>(CachedHandlers.owq.nz);
			builder.a<eaf>(CachedHandlers.owq.oc);
			builder.a<eag>(CachedHandlers.owq.oj);
			builder.a<eah>(CachedHandlers.owq.om);
			builder.a<eaj>(CachedHandlers.owq.oo);
			builder.a<eak>(CachedHandlers.owq.op);
			// The member here is named or. The @ prefix is legal on any identifier and leaves the
			// name unchanged, so @or and or refer to the same member.
			builder.a<eal>(CachedHandlers.owq.@or);
			builder.a<eam>(CachedHandlers.owq.pe);
			builder.a<ean>(CachedHandlers.owq.pm);
			builder.a<eao>(CachedHandlers.owq.pu);
			builder.a<eap>(CachedHandlers.owq.px);
			builder.a<eaq>(CachedHandlers.owq.qa);
			builder.a<ear>(CachedHandlers.owq.qb);
			builder.a<eas>(CachedHandlers.owq.qc);
			builder.a<eat>(CachedHandlers.owq.qd);
			builder.a<eau>(CachedHandlers.owq.qg);
			builder.a<eav>(CachedHandlers.owq.qh);
			builder.a<eaw>(CachedHandlers.owq.qi);
			builder.a<eax>(CachedHandlers.owq.qj);
			builder.a<eay>(CachedHandlers.owq.qk);
			builder.a<eaz>(CachedHandlers.owq.ql);
			builder.a<eba>(CachedHandlers.owq.qm);
			builder.a<ebb>(CachedHandlers.owq.qp);
			builder.a<ebc>(CachedHandlers.owq.qq);
			builder.a<ebd>(CachedHandlers.owq.qr);
			builder.a<ebe>(CachedHandlers.owq.qu);
			builder.a<ebf>(CachedHandlers.owq.qv);
			builder.a<ebg>(CachedHandlers.owq.qw);
			builder.a<ebh>(CachedHandlers.owq.qx);
			builder.a<ebi>(CachedHandlers.owq.rc);
			builder.a<ebj>(CachedHandlers.owq.rh);
			builder.a<ebk>(CachedHandlers.owq.ri);
			builder.a<ebl>(CachedHandlers.owq.rk);
			builder.a<ebm>(CachedHandlers.owq.rl);
			builder.a<ebn>(CachedHandlers.owq.rm);
			builder.a<ebo>(CachedHandlers.owq.rn);
			builder.a<ebp>(CachedHandlers.owq.rs);
			// eai is placed after ebp, away from eah and eaj above. Its handler is still picked by
			// the name rx, so its position has no effect on which member it receives.
			builder.a<eai>(CachedHandlers.owq.rx);
			builder.a<ebq>(CachedHandlers.owq.ry);
			builder.a<ebr>(CachedHandlers.owq.sc);
			builder.a<ebs>(CachedHandlers.owq.sd);
			builder.a<ebt>(CachedHandlers.owq.sh);
			builder.a<ebu>(CachedHandlers.owq.si);
			builder.a<ebv>(CachedHandlers.owq.sj);
			// The last four lines close the method with ehc, ehd, ehe and then ehb. Because the
			// calls run in written order, ehb's call is the final one made before the method
			// returns.
			builder.a<ehc>(CachedHandlers.owq.sk);
			builder.a<ehd>(CachedHandlers.owq.sl);
			builder.a<ehe>(CachedHandlers.owq.sm);
			builder.a<ehb>(CachedHandlers.owq.sn);
		}
	}
}
